/*
 * Drives first-world levels through the GameTest command helper and checks the text board, the
 * screens shown, pushes, stars and what is stored in ObscuredPrefs. Play opens a level through the
 * menus, so each test that calls it starts from the main menu. Stars reads the level-completed
 * screen, Marks reads the level selector, and Saved reads the stored byte for a level. Board
 * strings use Sokoban text notation: '#' is a wall, '@' the cat, '$' a ball, '.' a goal, '*' a
 * ball on a goal and '+' the cat on a goal.
 */
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class PlayTests : GameTest {
	void Play(int world, int level) {
		Do("click RequestPlay", "click ChooseWorld " + world, "click ChooseLevel " + level);
		Assert.Equal(level.ToString(), game.txtLevel.text);
	}

	/// <summary>
	/// Counts star objects under the completed-level content, so it only means something once
	/// LevelCompletedScreen is up.
	/// </summary>
	int Stars() {
		return game.LevelCompletedContent.GetComponentsInChildren<Transform>().Count(t => t.name == "LevelCompletedStar");
	}

	/// <summary>
	/// Finds the selector button named after the level number and counts children with the given
	/// name, such as "Starsmall", "Padlocksmall" or "Savesmall".
	/// </summary>
	int Marks(int level, string mark) {
		return game.ChooseLevelScreenContent.Find(level.ToString()).GetComponentsInChildren<Transform>().Count(t => t.name == mark);
	}

	/// <summary>
	/// Reads the first pack's 100-byte array, where index level - 1 holds that level, so Saved(1)
	/// is byte 0. The tests expect 1 for an opened level and stars + 1 once it is played; for
	/// example, three stars store 4.
	/// </summary>
	byte Saved(int level) {
		return ObscuredPrefs.GetByteArray("LevelPackLevels_1", 0, 100)[level - 1];
	}

	[Fact]
	public void ALevelPlayedByStickEndsWithItsStars() {
		Play(1, 1);
		Assert.Equal("#####\n#@$.#\n#####\n", Program.Board());
		// Moving left into the wall leaves the board as it was.
		Do("left");
		Assert.Equal("#####\n#@$.#\n#####\n", Program.Board());
		Do("right");
		Assert.Equal("#####\n# @*#\n#####\n", Program.Board());
		Assert.Equal("LevelCompletedScreen", Screens);
		Assert.Equal("Pushes: 1", game.levelMovementsTXT.text);
		Assert.Equal("Target: 1", game.levelTargetMovsTXT.text);
		Assert.Equal(3, Stars());
		// Three stars store 4 for level 1, and finishing it opens level 4 (value 1) while level 5
		// keeps its padlock.
		Assert.Equal(4, Saved(1));
		Assert.Equal(1, Saved(4));
		Do("b");
		Assert.Equal("ChooseLevelScreen", Screens);
		// The pack selector counts 3 of 300 stars, and the world selector later shows the same 3
		// of 3000.
		Assert.Equal("3 / 300", game.starCountLevelSelector.text);
		Assert.Equal(3, Marks(1, "Starsmall"));
		Assert.Equal(0, Marks(4, "Padlocksmall"));
		Assert.Equal(1, Marks(5, "Padlocksmall"));
		Do("b");
		Assert.Equal("3 / 3000", game.starCountWorldSelector.text);
	}

	[Fact]
	public void StarsGoByPushesAgainstTheMinimum() {
		Play(1, 1);
		// With 13 and 10 the result is one star (saved 2), with 12 and 10 two stars (3), and with
		// 10 and 10 three stars (4).
		game.levelIsCompleted(13, 10);
		Program.Settle();
		Assert.Equal(1, Stars());
		Assert.Equal(2, Saved(1));
		Do("click repeatLevel");
		// Repeating the level closes every screen so play resumes.
		Assert.Equal("", Screens);
		game.levelIsCompleted(12, 10);
		Program.Settle();
		Assert.Equal(2, Stars());
		Assert.Equal(3, Saved(1));
		Do("click repeatLevel");
		game.levelIsCompleted(10, 10);
		Program.Settle();
		Assert.Equal(3, Stars());
		Assert.Equal(4, Saved(1));
		// The total counts the level's best result once, giving 3 rather than 1 + 2 + 3.
		Assert.Equal(3, (int)Get<ObscuredInt>("totalStars"));
		Restart();
		Assert.Equal(4, Saved(1));
		Play(1, 1);
		// Finishing the level and pressing start goes straight on to level 2.
		Do("right", "start");
		Assert.Equal("2", game.txtLevel.text);
	}

	[Fact]
	public void StarsOpenTheNextPack() {
		// 59 levels stored at 4 give 177 stars, and world 2 is still locked at that point.
		SaveProgress(1, 59, 4);
		Launch();
		Assert.True(Locked(2));
		Play(1, 60);
		game.levelIsCompleted(5, 5);
		Program.Settle();
		Do("b", "b");
		// Three stars from level 60 raise the total to 180, which opens world 2.
		Assert.Equal("180 / 3000", game.starCountWorldSelector.text);
		Assert.False(Locked(2));
		// The opened world 2 takes its full colour, while locked world 3 shows half the blue of
		// its colour.
		Assert.Equal(game.LevelScreensColors[1], game.ChooseWorldScreenContent.Find("2").GetComponent<tk2dSlicedSprite>().color);
		Assert.Equal(0.5f * game.LevelScreensColors[2].b, game.ChooseWorldScreenContent.Find("3").GetComponent<tk2dSlicedSprite>().color.b);
		Assert.Equal(1, ObscuredPrefs.GetInt("LevelPack_2", 0));
		Do("click ChooseWorld 2");
		Assert.Equal("ChooseLevelScreen", Screens);
	}

	/// <summary>
	/// Two balls sit side by side to the cat's right, with a goal below each.
	/// </summary>
	const string Level2 = "######\n##   #\n#@$$ #\n# .. #\n######\n";

	[Fact]
	public void WallsAndBlockedBallsStopTheCatAndStepsAreUndone() {
		Play(1, 2);
		// Right would push two balls at once and up runs into the wall, so neither move changes
		// the board.
		Do("right", "up");
		Assert.Equal(Level2, Program.Board());
		// "b" undoes the last step, so after stepping up the cat is back in the bottom-right cell.
		Do("down", "right", "right", "right", "up", "b");
		Assert.Equal("######\n##   #\n# $$ #\n# ..@#\n######\n", Program.Board());
		Do("up", "up", "left", "down");
		Assert.Equal("######\n##   #\n# $@ #\n# .* #\n######\n", Program.Board());
		// "x" puts the board back to Level2; the left ball is then pushed against the top wall,
		// where the second up cannot move it.
		Do("x", "down", "right", "up", "up");
		Assert.Equal("######\n##$  #\n# @$ #\n# .. #\n######\n", Program.Board());
	}

	[Fact]
	public void TouchWalksSwipesAndHoldsTheCat() {
		Play(1, 2);
		// Taps give column then row, counted from the top-left cell. Tapping a ball does nothing,
		// and tapping an empty cell walks the cat there.
		Do("tap 2 2");
		Assert.Equal(Level2, Program.Board());
		Do("tap 4 1");
		Assert.Equal("######\n##  @#\n# $$ #\n# .. #\n######\n", Program.Board());
		// The downward swipe from the cat's cell pushes the right ball onto its goal.
		Do("tap 3 1", "swipe 3 1 3 3");
		Assert.Equal("######\n##   #\n# $@ #\n# .* #\n######\n", Program.Board());
		// Holding on the bottom row below the cat pushes the left ball down. The counter shows
		// two, so walking steps are not counted as pushes.
		Do("tap 2 1", "hold 2 3 0.4");
		Assert.Equal("######\n##   #\n# @  #\n# ** #\n######\n", Program.Board());
		Assert.Equal("LevelCompletedScreen", Screens);
		Assert.Equal("Pushes: 2", game.levelMovementsTXT.text);
	}

	[Fact]
	public void AGameLeftIsKeptAndResumed() {
		Play(1, 2);
		// Leaving through the pause menu keeps the position, with the cat standing on the left
		// goal.
		Do("down", "right", "start", "click returnToLevelSelection");
		Assert.Equal("ChooseLevelScreen", Screens);
		Assert.Equal(1, Marks(2, "Savesmall"));
		const string left = "######\n##   #\n# $$ #\n# +. #\n######\n";
		Do("click ChooseLevel 2");
		Assert.Equal(left, Program.Board());
		// The kept position outlives a restart; RestartLevel then resets the board and drops the
		// save mark.
		Restart();
		Play(1, 2);
		Assert.Equal(left, Program.Board());
		Do("start", "click RestartLevel");
		Assert.Equal(Level2, Program.Board());
		Assert.Equal("", Screens);
		Do("start", "click returnToLevelSelection");
		Assert.Equal(0, Marks(2, "Savesmall"));
	}

	[Fact]
	public void PauseStopsPlayUntilResumed() {
		Play(1, 1);
		Do("start");
		Assert.Equal("PauseScreen", Screens);
		// While paused, moves are ignored.
		Do("right");
		Assert.Equal("#####\n#@$.#\n#####\n", Program.Board());
		Do("b");
		Assert.Equal("", Screens);
		// Pressing start twice pauses and resumes, and start, down, a also leaves the pause screen
		// with the board untouched.
		Do("start", "start");
		Assert.Equal("", Screens);
		Do("start", "down", "a");
		Assert.Equal("", Screens);
		Do("right");
		Assert.Equal("LevelCompletedScreen", Screens);
	}
}
