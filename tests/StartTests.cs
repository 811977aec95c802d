using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void NewGameShowsStatusBarOfANewPlayer()
	{
		Game.Start();
		var p = Game.player;
		var first = Game.gc.gameStatic.levels[1];
		var screen = Game.Screen().Replace("\r", "");
		Assert.Empty(Debug.errors);
		// The phone is held upright: the loader picks the phone's scene.
		Assert.True(Screen.width < Screen.height);
		Assert.Contains("Level\n      Value \"1\"", screen);
		Assert.Contains("Rubles\n      Icon [ruble]\n      Value \"0\"", screen);
		Assert.Contains("Gold\n      Icon [gold]\n      Value \"0\"", screen);
		Assert.Equal((400, 1, 0), (p.turns.Value, p.level.Value, p.exp.Value));
		// Stats full, at the maxima of the catalogue's level 1.
		Assert.Equal((first.healthMax, first.joyMax, first.knowledgeMax), (p.healthMax.Value, p.joyMax.Value, p.knowledgeMax.Value));
		Assert.Equal((p.healthMax.Value, p.joyMax.Value, p.knowledgeMax.Value), (p.health.Value, p.joy.Value, p.knowledge.Value));
		Assert.Equal(Game.gc.gameStatic.reqInfos.Count, p.items.Count);
		Assert.All(p.items.Values, i => Assert.False(i.bought.Value || i.delivered.Value));
		Assert.Empty(p.jobs);
		Assert.Equal((0, 0), (p.salary.Value, p.deathDoor.Value));
		Assert.True(p.persistent.firstTime);
		Assert.True(Game.gc.scene.tutorial.IsTutorialActive);

		// A new game takes its maxima from the catalogue's level 1 as it is now.
		first.healthMax = 120;
		Game.gc.Restart();
		Assert.Equal((120, 120), (Game.player.healthMax.Value, Game.player.health.Value));
	}
}
