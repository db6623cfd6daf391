using UnityEngine;

// A starting spot for one coin, child of the team that gets it; the team replaces it with a coin of this size
public class CoinPlaceHolder : MonoBehaviour
{
	public Coin.Size size = Coin.Size.Medium;
}
