/*
 * Keeps a level pack's progress in anti-cheat obscured values and names the menu case numbers. A
 * new pack starts with nothing unlocked and zero stars.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System;

using Random = System.Random;

public partial class GameLogic: MonoBehaviour 
{
	public class LevelPack
	{
		public ObscuredByte number;
		public ObscuredInt unlocked;		
		public ObscuredInt starsnumber;
        public ObscuredByte[] levels;
		
		public LevelPack(byte num)
		{
			number = num;
			unlocked = 0;
			starsnumber = 0;
            // The array always has 100 slots, so level indexes must stay between 0 and 99.
            levels = new ObscuredByte[100];
		}
	}
	
	/// <summary>
	/// The ChangeMenu cases that the world and level screens open.
	/// </summary>
	public static class CurrentMenus
	{
		public const int CHOOSE_WORLD_SCREEN = 26;
		public const int CHOOSE_LEVEL_SCREEN = 27;
		public const int UNLOCK_WORLD = 32;
		public const int UNLOCK_LEVEL = 33;
	}
}
