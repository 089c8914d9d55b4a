using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Security.Cryptography;
using Allavex.Framework.Cryptography;


namespace Allavex.Framework.Cryptography
{
    // AES 알고리즘으로 문자열을 암호화/복호화하는 기능을 제공하는 클래스
    public class AES
    {
        // 문자열을 복호화
        // >>> input: 복호화할 문자열
        // >>> passphrase: 비밀번호
        // >>> keySize: AES 키의 크기 (128, 256 등)
        // <<< return: 복호화된 문자열
        public static string Decrypt(string input, string passphrase, int? keySize = null)
        {
            // The key is the passphrase's MD5 written as 32 uppercase hex characters, so it is 32
            // bytes. It must be derived exactly as in Encrypt.
            byte[] hash = CreateMd5Hash(passphrase);
            // The layout is a 16-byte IV followed by the ciphertext, as Encrypt writes it. Decoded
            // input shorter than 16 bytes gives a negative array size and throws.
            byte[] encoded = Convert.FromBase64String(input);
            // get IV (first part)
            byte[] iv = new byte[16];
            // get cipher
            byte[] cipher = new byte[encoded.Length - iv.Length];
            // IV, Cipher 를 Byte 배열로 변환한다.
            Buffer.BlockCopy(encoded, 0, iv, 0, iv.Length);
            Buffer.BlockCopy(encoded, iv.Length, cipher, 0, encoded.Length - iv.Length);

            // AES 객체를 이용하여, 복호화 Byte -> String 스트림으로 변환한다.
            using (Aes aesAlg = Aes.Create())
            {
                // AES 객체에 키와 IV 를 설정한다.
                if (keySize != null && keySize > 0) 
                {
                    aesAlg.KeySize = (int) keySize;
                }
                else if (aesAlg.LegalKeySizes != null && aesAlg.LegalKeySizes.Length > 0) 
                {   
                    // With no keySize, the largest legal size is picked. CreateDecryptor still
                    // receives the 32-byte hash as the key.
                    aesAlg.KeySize = aesAlg.LegalKeySizes.Max(n => n.MaxSize);
                }

                // 복호화를 위한 Decryptor 객체를 생성한다.
                using(ICryptoTransform decryptor = aesAlg.CreateDecryptor(hash, iv))
                {
                    // 암호화된 Byte 배열과 Decryptor 를 이용하여 스트림 생성
                    using(MemoryStream msDecrypt = new MemoryStream(cipher))
                    {
                        // 복호화된 결과를 읽기 위한 스트림 생성
                        using(CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            // 복호화된 스트림을 읽어들여, 반환한다.
                            using(StreamReader srDecrypt = new StreamReader(csDecrypt)) 
                            {
                                // Padding is removed on read. A wrong passphrase or a damaged
                                // input normally throws CryptographicException instead of
                                // returning text.
                                return srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
            }
        }

        // 문자열을 암호화
        // >>> input: 암호화할 문자열
        // >>> passphrase: 비밀번호
        // >>> keySize: AES 키의 크기 (128, 256 등)
        // <<< return: 암호화된 문자열
        public static string Encrypt(string input, string passphrase, int? keySize = null)
        {
            // This must match Decrypt's key derivation, or nothing encrypted here can be read
            // back.
            byte[] hash = CreateMd5Hash(passphrase);
            // AES 객체를 생성하여, 암호화 문자열 -> 암호화 Byte 스트림으로 변환한다.
            using(Aes aesAlg = Aes.Create())
            {
                // AES 객체에 키와 IV를 설정
                if (keySize != null && keySize > 0) 
                {
                    aesAlg.KeySize = (int) keySize;
                }
                else if (aesAlg.LegalKeySizes != null && aesAlg.LegalKeySizes.Length > 0) 
                {
                    aesAlg.KeySize = aesAlg.LegalKeySizes.Max(n => n.MaxSize);
                }

                // 암호화를 위한 Encryptor 객체 생성
                using(ICryptoTransform encryptor = aesAlg.CreateEncryptor(hash, aesAlg.IV))
                {
                    // Aes 객체, encryptor 를 통한 Byte 스트림 생성
                    using(MemoryStream msEncrypt = new MemoryStream())
                    {
                        // 입력 문자열을 암호화하기 위한 쓰기스트림 생성
                        using(CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            // 스트림에 문자열을 암호화한다.
                            using(StreamWriter swEncrypt = new StreamWriter(csEncrypt)) 
                            {
                                // Disposing the writer flushes it and closes csEncrypt, which
                                // writes the final padded block. ToArray below must come after
                                // this.
                                swEncrypt.Write(input);
                            }


                            // IV 와 Cipher Text를 순서대로 Byte 배열에 저장하여, 새로운 Byte 배열을 생성한다.
                            byte[] iv = aesAlg.IV;
                            byte[] encryptedContent = msEncrypt.ToArray();

                            // The output is the IV, then the ciphertext. For example, a
                            // 5-character ASCII input pads to 16 bytes, so 16 + 16 = 32 bytes, or
                            // 44 Base64 characters.
                            byte[] combinedIvCt = new byte[iv.Length + encryptedContent.Length];
                            Buffer.BlockCopy(iv, 0, combinedIvCt, 0, iv.Length);
                            Buffer.BlockCopy(encryptedContent, 0, combinedIvCt, iv.Length, encryptedContent.Length);
                            
                            // 새로운 Byte 배열을 Base64 문자열로 변환하여 반환한다.
                            return Convert.ToBase64String(combinedIvCt);
                        }
                    }
                }
            }
        }

        // 비밀번호 문자열을 md5 해시로 변환
        private static byte[] CreateMd5Hash(string input) 
        {
            // 비밀번호 문자열을 md5 해시로 변환
            using(MD5 md5 = MD5.Create()) 
            {
                // 비밀번호 문자열을 바이트 배열로 변환한다
                byte[] inputBytes = Encoding.ASCII.GetBytes(input);
                // 비밀번호 문자열을 md5 해시로 변환한다.
                byte[] hash = md5.ComputeHash(inputBytes);
                
                // 16진 문자열로 변환
                StringBuilder sb = new StringBuilder();
                // ASCII maps every non-ASCII character to '?', so such passphrases can share a
                // key. Changing the hex format or case changes every key and breaks existing
                // ciphertexts.
                for(int i = 0; i < hash.Length;i++) 
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                
                // 해시 16진 문자열을 Byte로 변환후 반환한다.
                return Encoding.UTF8.GetBytes(sb.ToString());;
            }
        }

    }
}
