using UnityEngine;

// Base of the game's managers: one instance per type, reachable as T.instance.
public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T> {

	private static T _instance;

	// Looked up when not set yet, so callers may use it before the owner's own Awake ran.
	public static T instance {
		get {
			if (!_instance) _instance = FindObjectOfType<T>();
			return _instance;
		}
	}

	void Awake(){
		// A second copy (e.g. a reloaded scene next to a kept one) removes itself; the first stays.
		if (_instance && _instance != this){
			Destroy(this);
			return;
		}
		_instance = (T)this;
		// Runs once per instance: enabling or disabling the behaviour later does not repeat it.
		Initialize();
	}

	void OnDestroy(){
		if (!ReferenceEquals(_instance, this)) return;
		DeInitialize();
		_instance = null;
	}

	protected virtual void Initialize(){}

	protected virtual void DeInitialize(){}
}
