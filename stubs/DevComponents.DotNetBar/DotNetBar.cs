// Stand-in for the DevComponents DotNetBar ribbon library (not served here): only the types and
// the Text property that Util.LocalizationManager touches.
namespace DevComponents.DotNetBar
{
	public class BaseItem
	{
		public string Text { get; set; }
	}

	public class ButtonItem : BaseItem { }

	public class CheckBoxItem : BaseItem { }
}
