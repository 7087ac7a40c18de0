/// <summary>
/// Zero is no power-up.
/// </summary>
public enum Powerup {
	None,
	Boost,
	Invincible,
	Wave,
	Laser,
	Aquarium
}

public enum SoundFX {
	None,
	ButtonClick,
	ButtonBackClick,
	SliderFocusedObject,
	CameraShutter,
	LevelUp,
	NewHighscore,
	Boost,
	PowerupPickup,
	PowerupRoulette,
	PowerupSelected,
	PowerupActivatedAquarium,
	PowerupActivatedWave,
	/// <summary>
	/// From here to DeathEaten5 are the ten player sounds SceneBuilder pools by walking the enum,
	/// so they must stay contiguous and in this order.
	/// </summary>
	PowerupActivatedInvincibility,
	PowerupActivatedBoost,
	PowerupActivatedLaser,
	DeathElectricity,
	DeathLaser,
	DeathEaten1,
	DeathEaten2,
	DeathEaten3,
	DeathEaten4,
	DeathEaten5
}

public enum Music {
	None,
	MainMenu,
	Ingame
}

/// <summary>
/// The stored control method: Classic is the virtual joystick; 1 is touch steering.
/// </summary>
public enum GameControl {
	Classic
}

public enum GridSection {
	TopLeft,
	TopRight,
	BottomLeft,
	BottomRight
}

/// <summary>
/// Values run from 0 in declared order: SceneBuilder stores each skin's fish at its value, and
/// InventoryManager gives each fish the id value + 1, so Piranha_Orange has id 1.
/// </summary>
public enum FishSkin {
	Piranha_Orange,
	Piranha_Green,
	Piranha_Black,
	Piranha_Purple,
	Piranha_Blue,
	Shark_Blue,
	Shark_Pink,
	Shark_Yellow,
	Piranha_Nemo,
	Piranha_Bumblebee,
	Piranha_Reddit,
	Piranha_Youtuber_Bodil40,
	Shark_Grey,
	Piranha_Magenta_Green,
	Piranha_Pool,
	Piranha_Baby_Pink,
	Piranha_Baby_Yellow
}
