using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void NewGameShowsStatusBarOfANewPlayer()
	{
		Game.Start();
		var screen = Game.Screen();
		Assert.Empty(Debug.errors);
		Assert.Equal(400, Game.player.turns.Value);
		Assert.Equal(1, Game.player.level.Value);
		Assert.Contains("Level\n      Value \"1\"", screen.Replace("\r", ""));
		Assert.Contains("Rubles", screen);
		Assert.Contains("Gold", screen);
	}
}
