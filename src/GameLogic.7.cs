using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System;

using Random = System.Random;

using Flags = FlagsManager.Values;
using UpgradesNames = UpgradeManager.Values;
using MGSounds = SoundManager.MusicSources;

public partial class GameLogic: MonoBehaviour 
{
	/// <summary>
	/// One pack's progress, stored in obscured types.
	/// </summary>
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
            // Every pack always holds 100 level slots regardless of how many exist; the unlocked
            // count limits which slots are reachable.
            levels = new ObscuredByte[100];
		}
	}
}
