/*
 * Holds a serialized scene path string, exposed through Path, ToString and a derived Name.
 */
using System.IO;
using System;

namespace UnityEngine
{
	[Serializable]
	public class SceneReference : ISerializationCallbackReceiver
	{
		public string Path => path;
		/// <summary>
		/// For example, "Assets/Scenes/Main.unity" yields "Main"; the default empty path yields an
		/// empty name.
		/// </summary>
		public string Name => Path != null ? System.IO.Path.GetFileNameWithoutExtension(Path) : null;
		[SerializeField] private string path = string.Empty;

		public override string ToString() => path;

		/// <summary>
		/// Because the Obsolete attribute is error-level, calling this method directly through this
		/// class fails to compile.
		/// </summary>
		[Obsolete("에디터에 필요하며, 런타임 코드에서는 사용하지 마십시오!", true)]
		public void OnBeforeSerialize()
		{
		}

		[Obsolete("에디터에 필요하며, 런타임 코드에서는 사용하지 마십시오!", true)]
		public void OnAfterDeserialize()
		{
		}
	}
}
