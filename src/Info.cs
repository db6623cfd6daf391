/// <summary>
/// Builds a menu item's preview, title and description from TextManager keys; instances come only
/// from GetInfo, since the constructor is private.
/// </summary>
public class Info {
	private Info(string preview, string title, string description){
		this.preview = preview;
		this.title = title;
		this.description = description;
	}
	public static Info GetInfo(MenuElement type, int id){
		// Improvements with id 2 gives the prefix "MenuManager.Improvements.2.".
		var s = "MenuManager." + type + "." + id + ".";
		string preview		= TextManager.GetString(s+"Preview");
		string title		= TextManager.GetString(s+"Title");
		string description	= TextManager.GetString(s+"Description");
		
		return new Info(preview, title, description);
	}
	public string preview 		{ get; private set; }
	public string title 		{ get; private set; }
	public string description 	{ get; private set; }
}
