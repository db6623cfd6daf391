/*
 * Loads prefabs from Resources into a table indexed by prefab kind and coin size, and instantiates
 * them as children. LoadResources gives every Prefabs value a row sized for all coin sizes;
 * GetPrefabReference reads that table, and InstantiatePrefabAsChild loads it first if it is still
 * empty. Startup also caps queued frames at 2 and targets 60 fps.
 */
using UnityEngine;

public class ResourceManager : Singleton<ResourceManager> {

	public enum Prefabs {CoinModel, BlobShadow, EarthPuff, DeathTrigger, OnDeath, NatureChannel, OnNatureBirth, NUM_PREFABS};
	
	[System.Serializable]
	public class MultiDimensionalGO {
		
		public GameObject[] gameObjects;
		
		public MultiDimensionalGO(int size){
			
			gameObjects = new GameObject[size];
			
		}
	}

	[SerializeField] public MultiDimensionalGO[] prefabs;

	protected override void Initialize(){

		QualitySettings.maxQueuedFrames = 2;
		Application.targetFrameRate = 60;
	}

	/// <summary>
	/// Only BlobShadow and DeathTrigger use a single asset; every other kind has one per coin size.
	/// </summary>
	public static bool IsMultiSize(Prefabs prefab){

		switch(prefab){
		case Prefabs.BlobShadow: 	return false;
		case Prefabs.DeathTrigger: 	return false;
		default: 					return true;

		}

	}

	public void LoadResources(){


		prefabs = new MultiDimensionalGO[(int)Prefabs.NUM_PREFABS];

		foreach(Prefabs p in System.Enum.GetValues(typeof(Prefabs))){

			if(p == Prefabs.NUM_PREFABS) continue;

			prefabs[(int)p] = new MultiDimensionalGO((int)Coin.Size.NUM_SIZES);

			// Single sized
			if(!IsMultiSize(p)){

				// Single-size assets use the bare enum name and always sit in slot 0.
				prefabs[(int)p].gameObjects[0] = The_Helper.ResourceLoad<GameObject>(p.ToString());
				continue;
			}

			// Multiple Sizes.
			foreach(Coin.Size s in System.Enum.GetValues(typeof(Coin.Size))){

				if(s == Coin.Size.NUM_SIZES) continue;

				// Multi-size assets are named kind plus size, e.g. CoinModel with Small loads
				// "CoinModelSmall".
				prefabs[(int)p].gameObjects[(int)s] = The_Helper.ResourceLoad<GameObject>(p.ToString() + s.ToString());

			}


		}


	}

	public static GameObject GetPrefabReference(Prefabs prefab, Coin.Size size){

		if(!instance) return null;

		// Will always load the 0th position, for these.
		if(!IsMultiSize(prefab) || size == Coin.Size.NUM_SIZES)
			return instance.prefabs[(int)prefab].gameObjects[0];


		return instance.prefabs[(int)prefab].gameObjects[(int)size];

	}

	public static GameObject InstantiatePrefabAsChild(GameObject parent, Prefabs prefab, Coin.Size size){

		if(!instance) return null;

		// If the list is empty
		if(instance.prefabs == null || instance.prefabs.Length == 0){

			Debug.LogError("Resources were missing");

			instance.LoadResources();
			
		}

		return parent.PrefabInstantiateAsChild(GetPrefabReference(prefab, size));


	}
}
