/*
 * Takes a one-time snapshot of a TMP_Dropdown's option list, during Awake or on the first property
 * read, whichever comes first. Options added or removed on the dropdown later are not reflected in
 * the snapshot.
 */
using UnityEngine;
using TMPro;

namespace Allavex.Framework.Core.UI
{
    public class GP_TMPDropdownOptionCache : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown _dropdown;

        private TMP_Dropdown.OptionData[] _cachedOptionDatas;
        private bool _isCached;

        public TMP_Dropdown.OptionData[] CachedOptionDatas
        {
            get
            {
                if (!_isCached)
                {
                    Func_Cache();
                }

                return _cachedOptionDatas;
            }
        }

        private void Awake()
        {
            if (!_isCached)
            {
                Func_Cache();
            }
        }

        private void Func_Cache()
        {
            if (_isCached)
            {
                return;
            }

            _cachedOptionDatas = new TMP_Dropdown.OptionData[_dropdown.options.Count];
            // List CopyTo copies the OptionData references, so the array holds the same option
            // objects that the dropdown has rather than duplicates.
            _dropdown.options.CopyTo(_cachedOptionDatas);

            _isCached = true;
        }
    }
}
