// Stand-in for UnityEngine.Shader: a shader known by name (every name is found; nothing is compiled).
namespace UnityEngine
{
	public class Shader : Object
	{
		internal Shader()
		{
		}

		public static Shader Find(string name)
		{
			Shader shader = new Shader();
			shader.name = name ?? "";
			return shader;
		}
	}
}
