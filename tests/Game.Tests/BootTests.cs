using UnityEngine;
using Xunit;

public class BootTests : SceneTest
{
	[Fact]
	public void mainMenuFollowsTheLoginScreen()
	{
		run("frames 3");
		Assert.NotNull(control("Login"));
		run("click Login", "wait 2");
		Assert.NotNull(control("Solo Mode"));
		run("click Settings", "frames 2");
		Assert.NotNull(control("Key Bindings"));
	}
}
