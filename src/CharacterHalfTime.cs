/// <summary>
/// The "HalfTime" event's parameter: the character that passed the half-time trigger and its score there.
/// </summary>
public class CharacterHalfTime
{
	public Character character;
	public int score;
}
