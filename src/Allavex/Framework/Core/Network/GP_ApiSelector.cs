/*
 * Holds the one GP_IApiService the app uses. It is built on first read of Service from
 * CurrentType, which defaults to World.
 */
using UnityEngine;

namespace Allavex.Framework.Core.Network
{
    // ApiServiceType 기반 서비스 선택
    public static class GP_ApiSelector
    {
        private static GP_IApiService _service;

        public static GP_IApiService Service
        {
            get
            {
                // Built on first access, then cached for every later read.
                if (_service == null)
                    Func_RefreshService();
                return _service;
            }
        }

        public static ApiServiceType CurrentType { get; private set; } = ApiServiceType.World;

        private static void Func_RefreshService()
        {
            switch (CurrentType)
            {
                case ApiServiceType.Vrware:
                    break;
                case ApiServiceType.World:
                    _service = new GP_WorldAPIService();
                    break;
            }
            // Logged each time a service is built, including on the first access.
            Debug.Log($"[ApiSelector] Change service: {CurrentType}");
        }
    }
}
