// A shot the computer (or the tutorial's hint) picks: which coin, at which coin, turned how far and fired how hard
public class Move
{
	public CoinManager coinToUse;
	public CoinManager coinToTarget;
	// The charge to fire with, 0..1; 0 means no shot
	public float powerToUse;
	// Yaw relative to coinToUse's forward, positive to the right
	public float degreesToTurn;
}
