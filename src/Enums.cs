// The game's shared enums. Values are array indices, ids or names in keys, so order and spelling matter.

// 0..3 index the power-up buttons, gems and costs (3, 7, 11, 15); NUM_POWERUPS counts them.
public enum PowerUp {
	Strength,
	Return,
	Fellowship,
	Darkening,
	NUM_POWERUPS
}

// 0..8: the index into the save's trophy arrays and the id of "MenuManager.Achievements.<id>.*".
public enum Achievements {
	Veteran,			// level stars
	Masterful,			// upgrade stars
	OverAchiever,		// achievement stars
	ForJustice,			// enemies removed
	Relentless,			// chain removals
	ElementallyFavored,	// power-ups used
	ISeeYou,			// level 3
	BareHanded,			// level 7
	PopulationControl	// level 8
}

// The menu's windows; names build the text keys "MenuManager.<element>...".
public enum MenuElement {
	None,
	Levels,
	Improvements,
	Achievements,
	Info,
	Multiplayer,
	IntroUIManager = None	// the intro screen: no menu window chosen yet
}

// Indexes the camera curves; "SetScale" + name is a coroutine of CameraManager.
public enum CameraMode {
	ThirdPerson,
	Overview
}

// Store products; "VersionFull" becomes the product id "version.full".
public enum ProductName {
	VersionFull
}

// The store the app was installed from; NOK when none is known.
public enum AndroidMarketPlace {
	NOK,
	GooglePlay,
	AmazonAppStore,
	SamsungStore
}

// Left is audio channel 0, Right channel 1.
public enum Direction_1D {
	Left,
	Right
}

public enum Direction_2D {
	Left,
	Right,
	Up,
	Down
}

public enum KeepOrRemove {
	Keep,
	Remove
}

public enum ChatShowHideType {
	None,
	Animator,
	Fade
}
