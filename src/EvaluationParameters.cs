// How the computer weighs the shots it can take (MoveEvaluator)
[System.Serializable]
public class EvaluationParameters
{
	// Per point of an enemy coin knocked off the floor
	public float valueWeight = 1f;
	// Per point of an enemy coin pushed towards the edge but not off it (scaled by how far it gets)
	public float pushWeight = 0.3f;
	// Per point of a coin knocked off by the target in turn (recursion)
	public float chainWeight = 0.8f;
	// Per point of the shooter itself likely to slide off after the hit
	public float selfLossWeight = 1.5f;
	// Per point of the shooter that would slide off if the shot missed
	public float missRiskWeight = 0.25f;
	// Share of the worth lost for a glancing hit (angled 90 degrees) against a straight one
	public float cutPenalty = 0.5f;
	// Worth lost per unit of distance to the target: long shots miss more often
	public float distancePenalty = 0.05f;
	// Speed given above the minimum a knock-out needs
	public float powerMargin = 1.15f;
}
