using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System.IO;

namespace Allavex.Framework.Core.DataFiltering
{
    /// <summary>
    /// One rule. With Exclude off an item passes when the rule matches; with Exclude on it passes
    /// only when the rule does not match.
    /// </summary>
    [Serializable]
    public class JsonFilterItem
    {
        [SerializeField] private string _filterName;                // 필터 이름
        [SerializeField] private bool _enabled = true;              // 활성화 여부
        [Tooltip("체크하면 조건에 '일치하지 않는' 데이터를 찾습니다. (NOT 조건)")]
        [SerializeField] private bool _exclude = false;             // 일치하지 않는 값과 비교함.
        [SerializeField] private SearchMode _mode;                  // 필터 모드
        [SerializeField] private string _key;                       // 대상 키
        [Tooltip("이 리스트에 있는 값 중 하나라도 일치하면 통과 (OR 조건)")]
        [SerializeField] private List<string> _allowedValues = new List<string>();

        #region 프로퍼티
        public string FilterName => _filterName;
        public bool Enabled => _enabled;
        public bool Exclude => _exclude;
        public SearchMode Mode => _mode;
        public string Key => _key;
        public List<string> AllowedValues => _allowedValues;
        #endregion
    }

    /// <summary>
    /// Rules combine with AND: an item is kept only if every enabled rule passes.
    /// </summary>
    [CreateAssetMenu(fileName = "GP_JsonFilterSettings", menuName = "Allavex/ScriptableObject/FilterConfig/GP_JsonFilterSettings")]
    public class GP_JsonFilterSettings : ScriptableObject
    {
        [Header("Filter Information")]
        [TextArea(3, 5)]
        [SerializeField] private string _filterDescription;          // 필터 설명
        
        [Header("Filter Rules")]
        [SerializeField] private List<JsonFilterItem> _filters = new();

        // 비교 연산 최적화를 위한 HashSet 캐시 (런타임 생성)
        // 리스트 내부 값을 대소문자 무시 비교자(OrdinalIgnoreCase)로 저장하여
        // 대소문자 구분 없는 빠른 검색(Case-Insensitive Search)을 수행합니다.
        private Dictionary<int, HashSet<string>> _valueCache = new Dictionary<int, HashSet<string>>();
        
        /// <summary>
        /// JSON 문자열을 읽어들이면서 동시에 필터링하고 결과를 반환합니다.
        /// 메모리 효율을 위해 전체 JSON을 객체화하지 않고 스트리밍 방식으로 처리합니다.
        /// </summary>
        /// <returns>필터링된 JToken 객체 또는 JToken 리스트</returns>
        public object Func_ExecuteFilter(string jsonString)
        {
            // Null or empty input returns null before the cache is rebuilt.
            if (string.IsNullOrEmpty(jsonString)) return null;

            // 캐시 갱신
            PrepareValueCache();

            // Any parse error is logged and falls through to the final null, the same result as a
            // root that matches nothing.
            try
            {
                using (var stringReader = new StringReader(jsonString))
                using (var jsonReader = new JsonTextReader(stringReader))
                {
                    // 첫 토큰 확인 (배열이냐 객체냐)
                    if (!jsonReader.Read()) return null;

                    // CASE 1: Root가 Array인 경우 (최적화 대상)
                    // [ {item1}, {item2}... ] 형태
                    if (jsonReader.TokenType == JsonToken.StartArray)
                    {
                        // Each element is read on its own with JToken.ReadFrom, so only elements
                        // that pass stay referenced.
                        List<JToken> filteredArray = new List<JToken>();

                        // 배열의 끝(EndArray) 전까지 반복
                        while (jsonReader.Read() && jsonReader.TokenType != JsonToken.EndArray)
                        {
                            // 현재 위치의 아이템 하나만 메모리에 로드 (Stream Reading)
                            // ReadFrom을 사용하면 JsonReader의 현재 지점부터 파싱합니다.
                            JToken item = JToken.ReadFrom(jsonReader);

                            // 필터 검증
                            if (Func_IsMatch(item))
                            {
                                filteredArray.Add(item);
                            }
                            // 불필요한 아이템은 Add하지 않으므로 GC 대상이 됨 -> 메모리 절약
                        }

                        // An empty root array gives an empty list, not null.
                        return filteredArray;
                    }

                    // CASE 2: Root가 Object인 경우 (단일 객체 또는 {data: [...]})
                    // 주로 루트가 객체이고 내부에 data 배열이 있는 형태({"data": [...]}) 처리
                    if (jsonReader.TokenType == JsonToken.StartObject)
                    {
                        // 객체 전체를 읽어서 내부의 배열을 필터링
                        JToken root = JToken.ReadFrom(jsonReader);
                        // A root object without a "data" key gives null here, which fails the
                        // JArray test below.
                        JToken dataArray = root["data"];

                        // Only an array under "data" is filtered item by item. Any other shape is
                        // filtered as one object.
                        if (dataArray is JArray arr)
                        {
                            List<JToken> filteredArray = new List<JToken>();
                            foreach (var item in arr)
                            {
                                if (Func_IsMatch(item))
                                    filteredArray.Add(item);
                            }
                            return filteredArray;
                        }

                        // data 배열이 아니고 단일 객체라면 객체 자체 필터링
                        return Func_IsMatch(root) ? root : null;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[JsonFilterSettings] Optimized Parsing Error: {ex.Message}");
            }

            // Reached on parse errors and on roots that are neither an array nor an object, such
            // as a bare number.
            return null;
        }

        /// <summary>
        /// 필터의 AllowedValues를 HashSet으로 변환하여 캐싱
        /// </summary>
        private void PrepareValueCache()
        {
            // Keys are filter indexes, so this must be rebuilt whenever _filters changes;
            // Func_ExecuteFilter does that on every call. A rule with no allowed values gets no
            // entry.
            _valueCache.Clear();
            for (int i = 0; i < _filters.Count; i++)
            {
                var filter = _filters[i];
                if (filter.AllowedValues != null && filter.AllowedValues.Count > 0)
                {
                    // 대소문자 구분 없는 비교를 위해 OrdinalIgnoreCase 비교자 사용
                    _valueCache[i] = new HashSet<string>(filter.AllowedValues, StringComparer.OrdinalIgnoreCase);
                }
            }
        }

        /// <summary>
        /// 해당 아이템이 모든 활성화된 필터 조건을 통과하는지 확인
        /// </summary>
        private bool Func_IsMatch(JToken item)
        {
            // 하나라도 필터에서 걸리면 false (AND 조건)
            for (int i = 0; i < _filters.Count; i++)
            {
                var filter = _filters[i];
                // Disabled rules neither pass nor reject an item.
                if (!filter.Enabled) continue;

                // Exclude(!=) 조건일 때, EvaluateFilter의 결과가 배제 조건 값과 '동일'하면 실패
                if (Func_EvaluateFilter(item, filter, i) == filter.Exclude)
                {
                    // This fails when Exclude is false and the rule is false, or when Exclude is
                    // true and the rule is true.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 개별 필터 규칙 검사
        /// </summary>
        private bool Func_EvaluateFilter(JToken item, JsonFilterItem filter, int filterIndex)
        {
            // 캐시 확인
            if (!_valueCache.ContainsKey(filterIndex))
            {
                // A rule without allowed values always matches. With Exclude set, it therefore
                // rejects every item.
                return true; 
            }

            var allowedSet = _valueCache[filterIndex];

            // JSON 경로(key)에 맞는 토큰들 찾기
            string targetPath = (filter.Mode == SearchMode.DirectPath) ? filter.Key : $"..{filter.Key}";
            // DirectPath uses Key as a JSONPath from the item. Other modes search at any depth,
            // e.g. Key "level" becomes "..level". Any one found token that matches is enough.
            IEnumerable<JToken> foundTokens = item.SelectTokens(targetPath);

            // 찾은 값 순회 검사
            foreach (var token in foundTokens)
            {
                // 배열인 경우 내부 값 중 하나라도 포함되면 true
                if (token is JArray tokenArray)
                {
                    // Each array element is checked on its own. Exact set lookup applies in every
                    // mode; substring search applies only in ContainsValue.
                    foreach (var valToken in tokenArray)
                    {
                        // 기본 ToString() 비교
                        string valStr = valToken.ToString();
                        if (allowedSet.Contains(valStr) || (filter.Mode == SearchMode.ContainsValue && filter.AllowedValues.Exists(keyword => valStr.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)))
                            return true; 
                    }
                }
                else
                {
                    // Values compare by their text form, so the number 5 matches the allowed value
                    // "5".
                    string tokenVal = token.ToString();
                    
                    // ContainsValue 모드일 경우: 단어가 포함되어 있는지 확인 (Fuzzy Match)
                    // 예: Key의 값이 "Error_Critical" 일 때, Filter 값 "Error"가 있으면 true
                    if (filter.Mode == SearchMode.ContainsValue)
                    {
                        // This mode checks substrings only, not the cached set. An empty keyword
                        // matches every value because IndexOf returns 0 for it.
                        bool isContained = false;
                        // AllowedValues(키워드 리스트) 순회
                        foreach (var keyword in filter.AllowedValues)
                        {
                            // StringComparison.OrdinalIgnoreCase: 대소문자 무시 및 바이트 단위 비교
                            if (tokenVal.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                isContained = true;
                                break;
                            }
                        }
                        if (isContained)
                            return true;
                    }                    
                    else
                    {
                        // 정확한 값 매칭은 ToLower()로 다시 만들지 않고 Contains()를 활용합니다.
                        // (OrdinalIgnoreCase 비교이므로 이미 대소문자 무시가 완료됨)
                        if (allowedSet.Contains(tokenVal))
                            return true;
                    }
                }
            }

            // No found token matched. This also covers a key that finds nothing.
            return false;
        }
    }
}
