/// <summary>
/// Pickup kinds; Pickup uses each member's name as its sprite name.
/// </summary>
public enum EPickupType {
	PickupHealth,
	PickupAmmo,
	PickupCash
}
