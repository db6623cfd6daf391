/*
 * Booting the game must show the intro panel with its Play button, print that panel's appearance,
 * and log no engine errors.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void BaseOpensOnTheIntroScreen()
	{
		Play.Boot();

		Assert.True(Play.IsShown("IntroPanel"));
		Assert.Contains("[button PlayButton]", Engine.Describe());
		Assert.Contains("+ IntroPanel", Play.Output.ToString());
		Assert.Empty(Engine.Errors);
	}
}
