/*
 * Packs many same-sized textures into one runtime atlas laid out as a fixed grid and hands out one
 * Sprite per grid slot. Func_Initialize builds an empty texture at the asset's size and computes
 * the slot positions and sprites. Func_GetOrAddTexture maps a string key to a slot, reusing freed
 * slots first and then fresh ones, and grows the atlas to the next AtlasSize value when every slot
 * is taken. Growing rebuilds all sprites and raises OnAtlasExpanded. Dispose destroys the sprites,
 * the texture and the proxy GameObject found during initialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Allavex.Framework.Core.Optimization
{
    [CreateAssetMenu(fileName = "GP_GridTexturePacker", menuName = "Allavex/ScriptableObject/TexturePacker/GP_GridTexturePacker")]
    public class GP_GridTexturePacker : ScriptableObject, IDisposable
    {
        /// <summary>
        /// Raised after an expansion has replaced the texture and rebuilt every slot sprite, so
        /// sprites handed out earlier are destroyed and holders must fetch them again by key.
        /// </summary>
        public event Action OnAtlasExpanded;

        /*******************************************************************
        *               Unity Editor Setting Information
        ****************************************************************#*/
        /**************************************************
        * Atlas Texture Size Enum
        ************************************************/
        public enum AtlasSize
        {
            [InspectorName("128 x 128")]
            Size_128 = 128,

            [InspectorName("256 x 256")]
            Size_256 = 256,

            [InspectorName("512 x 512")]
            Size_512 = 512,

            [InspectorName("1024 x 1024")]
            Size_1024 = 1024,

            [InspectorName("2048 x 2048")]
            Size_2048 = 2048,

            [InspectorName("4096 x 4096")]
            Size_4096 = 4096,
        }

        /**************************************************
        * Grid Texture Size Enum
        ************************************************/
        public enum GridSize
        {
            [InspectorName("16 x 16")]
            Grid_16 = 16,

            [InspectorName("32 x 32")]
            Grid_32 = 32,

            [InspectorName("64 x 64")]
            Grid_64 = 64,

            [InspectorName("128 x 128")]
            Grid_128 = 128,

            [InspectorName("256 x 256")]
            Grid_256 = 256,

            [InspectorName("512 x 512")]
            Grid_512 = 512,
        }

        [Header("Original Settings (Asset)")]
        [SerializeField] private AtlasSize _selectedAtlasSize = AtlasSize.Size_1024;
        [SerializeField] private GridSize _selectedGridSize = GridSize.Grid_128;

        /// <summary>
        /// The padding border goes on every side of each cell, so it costs twice its value per slot
        /// along each axis.
        /// </summary>
        [Range(0, 8)] 
        [SerializeField] private int _padding = 2;
        [SerializeField] private TextureFormat _format = TextureFormat.RGBA32;

        /// <summary>
        /// Working atlas size, copied from the serialized choice at initialization and raised only
        /// by expansion, so the asset setting itself never changes at runtime.
        /// </summary>
        [NonSerialized] private int _runtimeAtlasSize;

        /******************************************************
        * Atlas Texture Size int value
        ****************************************************/
        private int AtlasInt => _runtimeAtlasSize;

        /******************************************************
        * Grid Texture Size int value
        ****************************************************/
        private int GridInt => (int)_selectedGridSize;
        /// <summary>
        /// Worked example: with Grid_128 and padding 2, each slot is 132 pixels, so a 1024 atlas
        /// fits 1024 / 132 = 7 columns and 7 rows, giving 49 slots.
        /// </summary>
        private int FullSlotSize => GridInt + (_padding * 2);

        /*******************************************************************
        *               빌드된 Atlas Texture StateData
        ****************************************************************#*/
        [System.NonSerialized] private Texture2D _atlasTexture; // 빌드된 대형 텍스처
        /// <summary>
        /// Maps each key to its slot index; the index selects both the position in _slotPositions
        /// and the sprite in _spriteCache.
        /// </summary>
        [System.NonSerialized] private Dictionary<string, int> _keyToIndexMap = new();
        /// <summary>
        /// Slots released by Func_RemoveTexture. They are popped in last-in-first-out order before
        /// any never-used index is taken.
        /// </summary>
        [System.NonSerialized] private Stack<int> _availableIndices = new();
        [System.NonSerialized] private List<Sprite> _spriteCache = new(); // 슬롯 정보 캐싱
        /// <summary>
        /// Corner pixel coordinates of each slot, indexed by slot. Entries are only appended, so an
        /// index keeps its position across expansions.
        /// </summary>
        [System.NonSerialized] private List<Vector2Int> _slotPositions = new(); // 각 슬롯 기준점
        /// <summary>
        /// Next slot that has never been used; slots at or above this value hold no key yet.
        /// </summary>
        [System.NonSerialized] private int _nextNewIndex;
        [System.NonSerialized] private int _maxSlots;

        public Texture2D AtlasTexture => _atlasTexture;

        [System.NonSerialized] private string _proxyObjectName;

        public void Func_Initialize()
        {
            int instanceID = GetInstanceID();

            // The proxy is looked up by a shared object name, so if a GameObject with that name
            // already exists it is reused rather than a second one being created.
            var go = GameObject.Find(GP_LifecycleProxy.ObjectName);

            GP_LifecycleProxy proxy = null;
            if (go == null)
            {
                go = new GameObject(GP_LifecycleProxy.ObjectName, typeof(GP_LifecycleProxy));
            }

            proxy = go.GetComponent<GP_LifecycleProxy>();
            proxy.Func_Bind(this);

            proxy.Func_SetName(nameof(GP_GridTexturePacker), instanceID);

            // The name is read back after Func_SetName so Dispose can find this exact GameObject
            // again.
            _proxyObjectName = proxy.gameObject.name;

            // 1. 설정 고정
            _runtimeAtlasSize = (int)_selectedAtlasSize;

            // Re-initializing drops every key mapping and resets the working size to the asset
            // setting, so any earlier expansion is lost.
            _keyToIndexMap.Clear();
            _availableIndices.Clear();
            _slotPositions.Clear();
            _nextNewIndex = 0;

            if (_atlasTexture != null)
            {
                DestroyImmediate(_atlasTexture);
            }

            _atlasTexture = new Texture2D(AtlasInt, AtlasInt, _format, false, false);
            _atlasTexture.filterMode = FilterMode.Bilinear;
            _atlasTexture.wrapMode = TextureWrapMode.Clamp;

            // The texture is cleared to zeroed pixels before slots are computed, so unused cells
            // and padding start transparent.
            Func_ClearAllPixels(_atlasTexture);
            Func_UpdateAvailableSlots(AtlasInt, AtlasInt);
        }

        /// <summary>
        /// 현재 아틀라스가 커질 수 있는 크기에 따라 슬롯 위치를 미리 계산
        /// </summary>
        private void Func_UpdateAvailableSlots(int currentWidth, int currentHeight)
        {
            // Integer division drops the leftover strip; at 1024 with 132-pixel slots, the right
            // and top 100 pixels are never used.
            int cols = currentWidth / FullSlotSize;
            int rows = currentHeight / FullSlotSize;

            // Existing positions are skipped so that older slots keep their indices and only the
            // new cells added by a larger size are appended after them.
            HashSet<Vector2Int> existingPositions = new HashSet<Vector2Int>(_slotPositions); // 기존에 이미 확장되어서 생성된 슬롯

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    // 그리드 격자 기준좌표(Left-Top)값 계산
                    Vector2Int pos = new Vector2Int(
                        x * FullSlotSize, // 현재 그리드의 x 격자 위치 * 그리드 전체 사이즈
                        y * FullSlotSize // 현재 그리드의 y 격자 위치 * 그리드 전체 사이즈
                        );

                    // 이미 존재하는 슬롯이 아니면 추가
                    if (!existingPositions.Contains(pos))
                    {
                        _slotPositions.Add(pos);
                    }
                }
            }

            // Slot capacity equals the number of positions; the full check in Func_GetOrAddTexture
            // compares _nextNewIndex against this value.
            _maxSlots = _slotPositions.Count;

            Func_RebuildSpriteCache();
        }

        /// <summary>
        /// 슬롯 개수가 변할 때마다 캐시 갱신
        /// </summary>
        private void Func_RebuildSpriteCache()
        {
            // 이전 텍스처를 가리키는 스프라이트 제거
            for (int i = 0; i < _spriteCache.Count; i++)
            {
                // Sprites from the previous rebuild point at the old texture, so they are
                // destroyed before new ones are created for every slot.
                Destroy(_spriteCache[i]);
            }
            _spriteCache.Clear();
            for (int i = 0; i < _slotPositions.Count; i++)
            {
                Vector2Int pos = _slotPositions[i];
                // 데이터 끝의 여백(Padding)을 제외하고 메쉬가 계산되도록 함
                Rect rect = new Rect(
                    pos.x + _padding,
                    pos.y + _padding,
                    GridInt,
                    GridInt
                );

                // The rect covers only the grid area inside the padding, has a centered pivot and
                // uses 100 pixels per unit.
                Sprite s = Sprite.Create(_atlasTexture, rect, new Vector2(0.5f, 0.5f), 100f, 1, SpriteMeshType.FullRect);
                s.name = $"Slot_{i}";
                _spriteCache.Add(s);
            }
        }

        /// <summary>
        /// 텍스처 삽입 메인 로직
        /// </summary>
        public Sprite Func_GetOrAddTexture(string key, Texture2D newTexture)
        {
            // The first call without an explicit Func_Initialize sets everything up lazily.
            if (_atlasTexture == null)
            {
                Func_Initialize();
            }

            // 1. 기존 슬롯이 사용 중이라면 텍스처 픽셀 데이터 교체 후 즉시 반환
            if (_keyToIndexMap.TryGetValue(key, out int existingIndex))
            {
                // An existing key has its pixels overwritten in place and returns the same sprite,
                // so duplicate adds never use a second slot.
                Func_UpdateTextureAt(existingIndex, newTexture);
                return _spriteCache[existingIndex];
            }

            // 2. 새로운 텍스처 배치 확인
            if (_availableIndices.Count == 0 && _nextNewIndex >= _maxSlots)
            {
                // Expansion runs only when no freed slot and no fresh slot remain; null means the
                // atlas is already at the largest AtlasSize.
                if (!Func_TryExpandAtlas())
                {
                    return null; // 한계치(4096) 도달
                }
            }

            // A freed slot is reused before a fresh index is taken, so removed entries are
            // refilled before the grid grows.
            int targetIndex = _availableIndices.Count > 0 ? _availableIndices.Pop() : _nextNewIndex++;

            _keyToIndexMap.Add(key, targetIndex);
            Func_UpdateTextureAt(targetIndex, newTexture);

            return _spriteCache[targetIndex];
        }

        private bool Func_TryExpandAtlas()
        {
            // 128, 256, 512, 1024, 2048, 4096
            Array allSizes = Enum.GetValues(typeof(AtlasSize));

            int nextSize = _runtimeAtlasSize;

            bool foundNext = false;
            // Enum.GetValues returns the values in ascending order here, so the first one larger
            // than the working size is the next step, for example 1024 to 2048.
            foreach (int size in allSizes)
            {
                if (size > _runtimeAtlasSize)
                {
                    nextSize = size;
                    foundNext = true;
                    break;
                }
            }

            if (!foundNext)
            {
                return false; // 이미 설정된 최대 사이즈에 도달함
            }

            Debug.Log($"Expanding Atlas Runtime: {_runtimeAtlasSize} -> {nextSize} (Asset remains {(int)_selectedAtlasSize})");

            // [확장 로직]
            var oldTexture = _atlasTexture;
            int oldSize = _runtimeAtlasSize;
            // Only the runtime field changes, and AtlasInt reads it, so the new texture and the
            // slot layout below both use the larger size.
            _runtimeAtlasSize = nextSize; // 런타임 변수만 교체

            _atlasTexture = new Texture2D(AtlasInt, AtlasInt, _format, false, false);
            _atlasTexture.filterMode = FilterMode.Bilinear;
            _atlasTexture.wrapMode = TextureWrapMode.Clamp;

            Func_ClearAllPixels(_atlasTexture);
            // The whole old square is copied to the origin of the new texture, which keeps every
            // existing slot's pixels at the same coordinates.
            UnityEngine.Graphics.CopyTexture(oldTexture, 0, 0, 0, 0, oldSize, oldSize, _atlasTexture, 0, 0, 0, 0);

            // At 2048 with 132-pixel slots there are 15 x 15 = 225 slots: the first 49 keep their
            // old positions and 176 are appended.
            Func_UpdateAvailableSlots(AtlasInt, AtlasInt);

            // Listeners run while the old texture still exists, because it is destroyed only after
            // this call.
            OnAtlasExpanded?.Invoke();

            if (oldTexture != null)
            {
                DestroyImmediate(oldTexture);
            }

            return true;
        }

        private void Func_UpdateTextureAt(int index, Texture2D newTexture)
        {
            Vector2Int pos = _slotPositions[index];
            // Graphics.CopyTexture copies a GridInt-square region from the source's origin into
            // the slot, offset by the padding, so the source must be at least that large and in a
            // format compatible with the atlas.
            UnityEngine.Graphics.CopyTexture(newTexture, 0, 0, 0, 0, GridInt, GridInt, _atlasTexture, 0, 0, pos.x + _padding, pos.y + _padding);
        }

        public Sprite Func_GetSprite(string key)
        {
            if (_keyToIndexMap.TryGetValue(key, out int index))
            {
                // The bounds check returns null instead of throwing if the cache has fewer sprites
                // than the stored index.
                if (index < _spriteCache.Count) 
                    return _spriteCache[index];
            }

            return null;
        }

        private void Func_ClearAllPixels(Texture2D tex)
        {
            // A new Color32 array is all zeros, so this makes every pixel transparent black before
            // Apply uploads it.
            Color32[] clearColors = new Color32[tex.width * tex.height];
            tex.SetPixels32(clearColors);
            tex.Apply();
        }

        // 텍스처 제거
        public void Func_RemoveTexture(string key)
        {
            if (_keyToIndexMap.TryGetValue(key, out int index))
            {
                _keyToIndexMap.Remove(key);
                // Only the mapping is released; the slot's pixels and sprite stay until a later
                // add overwrites them. A second remove of the same key does nothing because the
                // key is already gone.
                _availableIndices.Push(index);
            }
        }

        public void Dispose()
        {
            for (int i = 0; i < _spriteCache.Count; i++)
            {
                if (_spriteCache[i] != null)
                {
                    DestroyImmediate(_spriteCache[i]);
                }
            }

            _spriteCache.Clear();

            if (_atlasTexture != null)
            {
                DestroyImmediate(_atlasTexture);
                _atlasTexture = null;
            }

            _keyToIndexMap.Clear();
            _availableIndices.Clear();
            _slotPositions.Clear();

            _nextNewIndex = 0;


            // The proxy is found by the name stored at initialization, so a name changed since
            // then is not found and that GameObject is left in place.
            GameObject go = GameObject.Find(_proxyObjectName);

            if (go != null)
            {
                DestroyImmediate(go);
            }
        }
    }
}
