/*
 * Defines coin kinds as shared instances: coins holds one per Size in enum order, and coinSource
 * is a separate one. Callers take a coin from GetCoinOfSize, get mass from an object's lossy
 * scale, then get power from that mass.
 */
using UnityEngine;
using UnityEngine.UI;

public class Coin{
//BEGIN MEMBERS
	public Size 		size;
	
	public int 			value;
	
	private float powerToMassRatio;
	public float effectsMultiplier;
//END MEMBERS
	
//BEGIN CONSTRUCTORS
	private Coin(Size size, int value, float powerToMassRatio, float effectsMultiplier){
		this.size 			= size;
		this.value 			= value;
		this.powerToMassRatio 
							= powerToMassRatio;
		this.effectsMultiplier
							= effectsMultiplier;
	}
//END CONSTRUCTORS
	
	public float 		GetMass(Vector3 lossyScale){ 
		if(The_Helper.isNaN(lossyScale)) return 1;
		
		// Scale (1,1,1) has magnitude about 1.732, so mass is about 4.68; a NaN scale gives 1.
		return lossyScale.magnitude*density; 
	}
	
	public float 		GetPower(float mass){ 
		
		// A Small coin with mass 4.68 gives 4.68*12*0.8, about 44.9.
		return mass*powerToMassRatio*overallPowMultiplier; 
	}
	
	
	public static Coin 	GetCoinOfSize(Size size){
		
		// NUM_SIZES is a count, not a size, so it falls back to Small.
		if(size == Size.NUM_SIZES){ return coins[0]; }
		
		return coins[(int)size];
	}
	
//BEGIN A
	private static readonly float 	overallPowMultiplier	= 0.8f;
	
	private static readonly float 	density 				= 2.7f;
	public static Coin [] 			coins					= new Coin[]{
		new Coin(Size.Small, 	4, 	12, 0.7f),
		new Coin(Size.Medium, 	5, 	11, 0.85f),
		new Coin(Size.Large, 	7, 	10, 1f)
	};
	public static Coin 				coinSource				= new Coin(Size.Large,	14,	11, 2);
	
	public enum Size{
		Small,
		Medium,
		Large,
		
		NUM_SIZES
	}
//END A
}
