/*
 * Builds bold rich-text labels once, each word coloured with the advisor text colour by AddColor,
 * SOURCE included.
 */
using UnityEngine;
using UnityEngine.UI;

public static class Strings{
	public static string 	SOURCE 					= "<b>" + "Source".AddColor(StaticValues.advisor_TextColor) 	+ "</b>";
	public static string 	ADVISOR					= "<b>" + "Advisor".AddColor(StaticValues.advisor_TextColor) 	+ "</b>";
	public static string 	ADVISOR_S				= "<b>" + "Advisor's".AddColor(StaticValues.advisor_TextColor)	+ "</b>";
}
