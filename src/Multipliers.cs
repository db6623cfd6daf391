/*
 * Turns the team's improvement stars into gameplay modifiers. Each property reads one slot of
 * teamInfo.starsPerImprovement on every access, so the values follow whatever TeamInfo was passed
 * in. The level-reading effects return 0 for level zero or below (locked is -1) and otherwise
 * scale with level out of three.
 */
using UnityEngine;

public class Multipliers{
	
		TeamInfo teamInfo;
	
	public Multipliers(TeamInfo teamInfo){
		
		this.teamInfo = teamInfo;
		
	}
	
	public float 	IMMOVABLE_FRICTION_MULTIPLIER{
		get{ 
			var level 		= teamInfo.starsPerImprovement[0];
			if(level <= 0){ return 0; }
			// Level 3 gives 0.45; level 1 gives 0.15.
			return 0.45f * level/3f;
		}	
	}
	
	public float 	UNDERDOG_POWER_MULTIPLIER{
		get{ 
			var level 		= teamInfo.starsPerImprovement[1]; 
			var underDogness= GameManager.enemyToPlayerRatio;
			if(level <= 0 || underDogness < 1){ return 0; }
			// Base-5 log of the enemy-to-player ratio: at level 3, ratio 5 gives 1 and ratio 25
			// gives 2.
			return Mathf.Log(underDogness, 5)*level/3f;
		}
	}
	
	public float 	SPIRITUAL_EFFECT_MULTIPLIER{ 
		get{ 
			var level 		= teamInfo.starsPerImprovement[2];
			if(level <= 0){ return 0; }
			return level/3f;
		} 
	}
	
	public float 	LIGHTNING_POWER_MULTIPLIER{
		get{ return 0.5f*(1 + SPIRITUAL_EFFECT_MULTIPLIER); }
	}
	
	public Coin.Size 	NATURE_COIN_SIZE{
		get{
			// Shares slot 2 with SPIRITUAL_EFFECT_MULTIPLIER; a locked slot (-1) falls to the
			// default Small.
			var level 		= teamInfo.starsPerImprovement[2];
			
			switch(level){
				case 0:
					return Coin.Size.Small;
				case 1:
					return Random.Range(0f,1f) < 0.33f ? Coin.Size.Small : Coin.Size.Medium;
				case 2:
					return Random.Range(0f,1f) < 0.33f ? Coin.Size.Large : Coin.Size.Medium;
				case 3:
					return Coin.Size.Large;
				default:
					return Coin.Size.Small;
			}
		}
	}
	
	public float	DEATH_RANGE_MULTIPLIER{
		get{ return 1.25f*(1 + SPIRITUAL_EFFECT_MULTIPLIER); }
	}
	
	public int		AGGRESSIVE_TURNS_BONUS{
		get{
			var level 		= teamInfo.starsPerImprovement[3];
			if(level <= 0){ return 0; }
			return 1; 	
		}
	}
	public float	BODYBUILDER_SCALE_MULTIPLIER{
		get{ 
			var level 		= teamInfo.starsPerImprovement[4];
			if(level <= 0){ return 0; }
			return 0.35f * level/3;
		}
	}
	public float	COMMANDER_POINTS_MULTIPLIER{
		get{ 
			var level 		= teamInfo.starsPerImprovement[5];
			if(level <= 0){ return 0; }
			// 4*level is integer, then divided by 21f: level 3 gives 12/21, about 0.571.
			return 4 * level/21f;
		}
	}
	public int		ZEN_MASTER_ENERGY_BONUS{
		get{ 
			var level 		= teamInfo.starsPerImprovement[6];
			if(level <= 0){ return 0; }
			return 2*level; 
		}
	}
}
