/// <summary>
/// Pawn life states; PlayerController moves a player from Alive through Dying to Dead.
/// </summary>
public enum EPawnState {
	Alive = 0,
	Dying,
	Dead,
	Normal
}
