using UnityEngine;
using UnityEngine.UI;
using System.Collections;

// A radial loading bar: its Image fills from empty to full over duration seconds, once or
// over and over.
[RequireComponent(typeof(Image))]
public class UICircularFill : MonoBehaviour {

	public float duration = 1f;
	public bool loop;

	public void Restart(){
		StopAllCoroutines();
		GetComponent<Image>().fillAmount = 0;
		if(gameObject.activeInHierarchy)
			StartCoroutine(Fill());
	}

	IEnumerator Fill(){
		Image image = GetComponent<Image>();
		do{
			for(float t = 0; t < duration; t += Time.deltaTime){
				image.fillAmount = t / duration;
				yield return new WaitForEndOfFrame();
			}
			image.fillAmount = 1;
			yield return new WaitForEndOfFrame();
		} while(loop);
	}
}
