// Stand-in for QRCodeEncodeController (QR code encoder asset): Encode turns a string into a black-on-white
// Texture2D and hands it to onQREncodeFinished (null when it can't be encoded). The encoding is ZXing.Net's.
using System;
using System.Collections.Generic;
using UnityEngine;
using ZXing;
using ZXing.QrCode;

public class QRCodeEncodeController : MonoBehaviour
{
    public enum CodeMode { QR_CODE }

    public delegate void QREncodeFinished(Texture2D tex);
    public event QREncodeFinished onQREncodeFinished;

    [SerializeField] private int _size = 512;

    public void Encode(string valueStr, CodeMode codeMode)
    {
        Texture2D texture = null;
        try
        {
            var hints = new Dictionary<EncodeHintType, object> { [EncodeHintType.CHARACTER_SET] = "UTF-8" };
            var matrix = new QRCodeWriter().encode(valueStr, BarcodeFormat.QR_CODE, _size, _size, hints);
            texture = new Texture2D(matrix.Width, matrix.Height, TextureFormat.RGBA32, false);
            var pixels = new Color32[matrix.Width * matrix.Height];
            var black = new Color32(0, 0, 0, 255);
            var white = new Color32(255, 255, 255, 255);
            // Texture rows run bottom-up, the matrix's top-down.
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    pixels[(matrix.Height - 1 - y) * matrix.Width + x] = matrix[x, y] ? black : white;
            texture.SetPixels32(pixels);
            texture.Apply();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            texture = null;
        }
        onQREncodeFinished?.Invoke(texture);
    }
}
