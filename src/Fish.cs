/// <summary>
/// A fish the player can choose: its id and its skin.
/// </summary>
public class Fish {

	public const byte Default = 1;

	public byte id;
	public FishSkin skin;

	public Fish(byte _id, FishSkin _skin) {
		id = _id;
		skin = _skin;
	}
}
