using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Allavex.Framework.Cryptography;

namespace Allavex.Framework.Cryptography 
{
    // RSA 알고리즘으로 문자열을 암호화/복호화 및 키 생성 기능을 제공하는 클래스
    public class RSA 
    {
        // RSA로 암호화된 문자열을 복호화
        // >>> input: 복호화할 문자열
        // >>> key: RSA 키
        // <<< return: 복호화된 문자열
        public static string Decrypt(string input, string key) 
        {
            // 키를 파싱하여, RSA 파라미터를 읽어들이고
            RSAParameters rp = (RSAParameters) new XmlSerializer(typeof(RSAParameters)).Deserialize(new StringReader(key));

            // 입력 문자열 -> Byte로 변환하여, RSA 복호화 후 문자열로 반환한다.
            byte[] dec = Decrypt(Convert.FromBase64String(input), rp);
            // The bytes are read as UTF-8 to match Encrypt(string, string). The input must be
            // Base64 of an OAEP-SHA1 ciphertext made with the matching public key.
            return Encoding.UTF8.GetString(dec);
        }

        // RSA 알고리즘으로 Byte 배열을 복호화
        // >>> input: 암호화된 Byte배열
        // >>> key: RSA Parameter
        // <<< return: 복호화된 Byte 배열
        public static Byte[] Decrypt(Byte[] input, RSAParameters key) 
        {
            // RSA 객체 생성
            using (System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create(key))
            {
                // 입력된 Bytes를 RSA.OaepSHA1 알고리즘으로 복호화하여 반환
                return rsa.Decrypt(input, RSAEncryptionPadding.OaepSHA1); 
            }
        }


        // 문자열을 암호화
        // >>> input: 암호화할 문자열
        // >>> key: RSA 키
        // <<< return: 암호화된 문자열
        public static string Encrypt(string input, string key) 
        {
            // 키를 파싱하여, RSA 파라미터를 읽어들인다.
            RSAParameters rp = (RSAParameters) new XmlSerializer(typeof(RSAParameters)).Deserialize(new StringReader(key));
            // 입력된 문자열을 Bytes로 변환하여, RSA 암호화 후 Base64로 인코딩된 문자열을 반환한다.
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(input), rp));
        }

        // RSA 알고리즘으로 Byte 배열을 암호화
        // >>> input: 암호화할 Byte 배열
        // >>> key: RSA 키 
        // <<< return: 암호화된 Byte 배열
        public static Byte[] Encrypt(Byte[] input, RSAParameters key) 
        {
            // RSA 객체 생성
            using (System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create(key))
            {
                // 입력된 Bytes를 RSA.OaepSHA1 알고리즘으로 암호화하여 반환
                return rsa.Encrypt(input, RSAEncryptionPadding.OaepSHA1); 
            }
        }

        // RSA 공개키/개인키 쌍을 생성
        // >>> out privateKey: 생성된 개인 키가 담김 (Out)
        // >>> out publicKey: 생성된 공개 키가 담김 (Out)
        // >>> keySize: 생성할 키의 길이 (Default 2048)
        // <<< return: 성공/실패 여부
        public static bool GenerateKeys(out string privateKey, out string publicKey, int keySize = 2048) 
        {
            // RSA 객체 생성
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(keySize);

            // XML 직렬화 대상인 RSA 파라미터를, RSA 객체로부터 생성
            RSAParameters rsaPublicKeyInfo = rsa.ExportParameters(false);
            // Passing true includes the private components. The public export omits them, so only
            // publicKey may be handed out.
            RSAParameters rsaPrivateKeyInfo = rsa.ExportParameters(true);

            // RSA 공개키
            StringWriter writer1 = new StringWriter();
            // Both keys are XML-serialized RSAParameters, which is the format that Encrypt and
            // Decrypt parse back.
            new XmlSerializer(typeof(RSAParameters)).Serialize(writer1, rsaPublicKeyInfo);
            publicKey = writer1.ToString();

            // RSA 개인키
            StringWriter writer2 = new StringWriter();
            new XmlSerializer(typeof(RSAParameters)).Serialize(writer2, rsaPrivateKeyInfo);
            privateKey = writer2.ToString();

            // Always true, because a failure throws instead. With the default 2048-bit key,
            // OAEP-SHA1 encrypts at most 256 - 2*20 - 2 = 214 bytes per call.
            return true;
        }
    }
}
