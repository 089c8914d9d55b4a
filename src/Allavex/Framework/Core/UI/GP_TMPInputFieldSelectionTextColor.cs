/*
 * Recolors the characters inside a TMP_InputField selection by writing vertex colors directly.
 * While a selection is made, the selected character quads in the first sub-mesh get
 * selectionTextColor and the others get the text color. When selection ends, every vertex in every
 * sub-mesh is reset to the text color unless a vertex gradient is enabled.
 */
using UnityEngine;
using TMPro;

namespace Allavex.Framework.Core.UI
{
    public class GP_TMPInputFieldSelectionTextColor : MonoBehaviour
    {
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private Color selectionTextColor = Color.white; // 선택 영역 글자 색상

        private void Awake()
        {
            // 이벤트 등록
            inputField.onEndTextSelection.AddListener(Func_OnEndTextSelection);
            // These listeners are removed in OnDestroy, so they live exactly as long as this
            // component.
            inputField.onTextSelection.AddListener(Func_OnTextSelection);
        }

        private void OnDestroy()
        {
            // 이벤트 제거
            inputField.onEndTextSelection.RemoveListener(Func_OnEndTextSelection);
            inputField.onTextSelection.RemoveListener(Func_OnTextSelection);
        }

        private void Func_OnEndTextSelection(string text, int start, int end)
        {
            TMP_TextInfo textInfo;
            int i;
            int j;

            textInfo = inputField.textComponent.textInfo;

            // 각 서브 메시에 대한 처리
            for (i = 0; i < textInfo.meshInfo.Length; i++)
            {
                // The enableVertexGradient check stays inside the loop, so with a gradient on the
                // loop visits every vertex and changes none of them.
                for (j = 0; j < textInfo.meshInfo[i].colors32.Length; j++)
                {
                    // 다수의 색이 있지 않다면
                    if (!inputField.textComponent.enableVertexGradient)
                    {
                        textInfo.meshInfo[i].colors32[j] = inputField.textComponent.color; // 원본 색상으로 원복
                    }
                }
            }

            // Only the color stream is pushed, so the mesh geometry is not rebuilt.
            inputField.textComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32); // 렌더링 반영
        }

        private void Func_OnTextSelection(string text, int start, int end)
        {
            // The selection can run either direction, so start and end are put in order first;
            // each character is taken as a quad of four vertices.
            int sIdx = Mathf.Min(start, end);
            int eIdx = Mathf.Max(start, end);
            int startVertex = sIdx * 4;
            int endVertex = eIdx * 4;
            TMP_TextInfo textInfo = inputField.textComponent.textInfo;

            int charIdx = 0;
            int vertexOffset = 0;

            while (charIdx < text.Length)
            {
                // 줄바꿈이나 공백은 버텍스 계산에서 제외
                if (char.IsWhiteSpace(text[charIdx]))
                {
                    charIdx++;
                    // Each skipped whitespace character adds one to vertexOffset, so later
                    // characters write four vertices earlier. This assumes whitespace produces no
                    // quad in the mesh.
                    vertexOffset++;
                    continue;
                }

                int currentVertex = charIdx * 4;
                int nextVertex = currentVertex + 4;

                for (int v = currentVertex; v < nextVertex; v++)
                {
                    if (v >= startVertex && v < endVertex)
                    {
                        // 선택 영역 -> 지정한 선택 색상 적용
                        textInfo.meshInfo[0].colors32[v - vertexOffset * 4] = selectionTextColor;
                    }
                    else
                    {
                        // 비선택 영역 -> 원본 색상 (다색이 없는 경우에만)
                        if (!inputField.textComponent.enableVertexGradient)
                        {
                            textInfo.meshInfo[0].colors32[v - vertexOffset * 4] = inputField.textComponent.color; // 원본 색상으로 원복
                        }
                    }
                }

                charIdx++;
            }

            // Only the first sub-mesh was edited here, but pushing the color stream applies the
            // change to the rendered text.
            inputField.textComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
        }
    }
}
