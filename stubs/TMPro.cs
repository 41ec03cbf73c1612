// Stand-in for TextMesh Pro (TMPro): a UI text that holds what it shows.
namespace TMPro
{
	public class TextMeshProUGUI : UnityEngine.UI.Graphic
	{
		public string text = "";
		public void SetText(string value) => text = value;
	}
}
