/*
 * Checks the cat and butterfly animations by letting the engine run: the cats fall into idle
 * animations when left alone, the menu cat punches when touched at its spot or when the butterfly
 * reaches its finger, and the butterfly wanders inside a fixed box.
 */
using UnityEngine;
using Xunit;

public class AnimationTests : GameTest {
	Animation MenuCat {
		get { return GameObject.FindWithTag("MenuChar").animation; }
	}

	bool Punching(Animation cat) {
		return cat.IsPlaying("A_punch_L") || cat.IsPlaying("A_punch_R");
	}

	[Fact]
	public void TheCatsIdleByThemselves() {
		game.menuCharFinger.localPosition = new Vector3(9f, 9f, 0f);
		Wait(6.6f);
		Assert.True(MenuCat.IsPlaying("A_cry") || MenuCat.IsPlaying("AtoB"));
		Do("click RequestPlay", "click ChooseWorld 1", "click ChooseLevel 2");
		Animation cat = GameObject.FindWithTag("MainChar").animation;
		Wait(20f);
		Assert.True(cat.IsPlaying("A_cry") || cat.IsPlaying("AtoB"));
	}

	[Fact]
	public void TheMenuCatPunchesWhenTouchedOrWhenTheButterflyComesBy() {
		game.menuCharFinger.localPosition = new Vector3(9f, 9f, 0f);
		// A GUI click at 480, 100 misses the cat; one at 480, 272 makes it punch.
		Do("gui 480 100");
		Assert.False(Punching(MenuCat));
		Do("gui 480 272");
		Assert.True(Punching(MenuCat));
		Wait(0.5f);
		Transform butterfly = GameObject.FindWithTag("MenuButterfly").transform;
		butterfly.position = game.menuCharFinger.position;
		butterfly.localEulerAngles = new Vector3(325f, 60f, 0f);
		Wait(0.02f);
		Assert.True(MenuCat.IsPlaying("A_punch_R"));
	}

	[Fact]
	public void TheButterflyFluttersInItsBox() {
		// A fixed seed makes the 3000 steps of random flight the same on every run.
		UnityEngine.Random.seed = 7;
		Transform butterfly = GameObject.FindWithTag("MenuButterfly").transform;
		Vector3 start = butterfly.localPosition;
		for (int i = 0; i < 3000; i++) {
			Engine.Step();
			Vector3 p = butterfly.localPosition;
			Assert.InRange(p.x, -0.6f, 2f);
			Assert.InRange(p.y, -2.1f, -0.2f);
		}
		Assert.NotEqual(start, butterfly.localPosition);
		Assert.Equal(1.8f, butterfly.GetComponent<Animation>()["Take 001"].speed);
	}
}
