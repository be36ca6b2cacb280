/// <summary>
/// Game-wide state that every enemy reads.
/// </summary>
public class Global {
	// While true every enemy holds still on the terrain.
	public static bool gamePause;
}
