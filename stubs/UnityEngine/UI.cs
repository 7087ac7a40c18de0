// Stand-in for Unity's UI (UnityEngine.UI): a plain stand-in; the input field keeps its text.
namespace UnityEngine.UI
{
	public class InputField : Behaviour
	{
		public string text = "";
	}
}
