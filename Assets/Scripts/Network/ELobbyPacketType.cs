/// <summary>
/// Lobby packet codes 0 to 14; NetworkHQ sends each one inside an 'L' packet as this number.
/// </summary>
public enum ELobbyPacketType {
	CancelStartGame,
	ClientConfirmHostConnect,
	FirstCommChat,
	HostSyncGameID,
	InitialCommunication,
	NoWorkshopFile,
	PrepareWorkshopTransmission,
	RemoveJoinManager,
	ReportSelectionChoiceChanged,
	SelectionChoiceChanged,
	SetNetworkID,
	SignalCharacterSelection,
	SignalStartGame,
	StartJoinCountdown,
	IncorrectPassword
}
