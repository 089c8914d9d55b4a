using System;
using System.Text;
using System.Security.Cryptography;
using Application = UnityEngine.Device.Application;
using SystemInfo = UnityEngine.Device.SystemInfo;
using Convert = System.Convert;

// ReSharper disable once CheckNamespace
namespace Allavex.Framework.Cryptography
{
    // Windows DPAPI (Data Protection API)를 사용하여 데이터를 암호화/복호화하는 클래스
    // 사용자 계정과 기기에 바인딩되어 암호화되며, 동일한 사용자/기기에서만 복호화 가능
    public class WindowsDPAPI
    {
        // 사용자별 고유한 entropy를 생성하여 다른 사용자의 데이터와 격리
        // productName(앱 식별자) + 기기 고유 식별자 + SHA256 해싱으로 안전한 entropy 생성
        private static byte[] Entropy()
        {
            // The entropy depends on productName and the device identifier. If either changes,
            // earlier ciphertexts can no longer be decrypted.
            var entropyString = Application.productName + ".dpapi.entropy." + SystemInfo.deviceUniqueIdentifier;
            using (var sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(Encoding.UTF8.GetBytes(entropyString));
            }
        }

        // 원본 문자열을 DPAPI(CurrentUser 스코프)로 암호화해 반환
        public static string Encrypt(string data)
        {
            // The result is tied to the current Windows user as well as to Entropy().
            var encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(data), Entropy(), DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encrypted);
        }

        // DPAPI(CurrentUser 스코프)로 암호화된 토큰을 복호화하여 원본 문자열을 반환
        public static string Decrypt(string data)
        {
            // Unprotect needs the same user and the same entropy as Protect. Otherwise it throws
            // CryptographicException.
            var decrypted = ProtectedData.Unprotect(Convert.FromBase64String(data), Entropy(),
                DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(decrypted);
        }
    }
}
