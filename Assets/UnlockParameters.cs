public class UnlockParameters  {
	public string UnlockReferenceName;
	public int TriggerValueInt; // generic for people who don't give a shit, game settings int
	public float TriggerValueFloat; // game settings float
	
	public UnlockParameters()
	{
		
	}
	
	/// <summary>
	/// Returns an empty string whatever the field values are.
	/// </summary>
	public string ExportConfig()
	{
		return string.Empty;
	}
	
}
