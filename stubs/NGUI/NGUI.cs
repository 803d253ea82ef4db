// Stand-in for the NGUI widgets: components that only hold their values; nothing is drawn. Not NGUI; only what this game calls.
using UnityEngine;

public class UILabel : MonoBehaviour
{
	public string text;
	public Font trueTypeFont;
	public Color color = Color.white;
}

public class UITexture : MonoBehaviour
{
	public Texture mainTexture;
	public Color color = Color.white;
}

public class UI2DSprite : MonoBehaviour
{
	public Sprite sprite2D;
}

public class UIButton : MonoBehaviour
{
	public Sprite normalSprite2D;
}

public class UIScrollView : MonoBehaviour
{
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}
