/*
 * Scales this object uniformly, from its Image's sprite texture aspect and the screen aspect,
 * recomputing only when the sprite or resolution changes since the last successful Recalculate.
 */
using UnityEngine;
using UnityEngine.UI;

public class Match_ScreenDims : MonoBehaviour  {

    Image image;
    Sprite lastSprite;
 

    Vector2 lastScreenRes = Vector2.zero;

    void Awake(){
        image = GetComponent<Image>();
    }

    public void Update() {

        if (!image)
            return;

        if (lastSprite != image.sprite || lastScreenRes != new Vector2(Screen.width, Screen.height)){
            Recalculate();
        }
    }

    public void Recalculate() {

        if (!image || !image.sprite)
            return;
        
        float imageAspect = (float)image.sprite.texture.width / (float)image.sprite.texture.height;
        float screenAspect = (float)Screen.width / (float)Screen.height;

        // Larger aspect over smaller, so the scale is never below 1: a 16:9 screen with a 4:3
        // texture gives 1.778/1.333 ≈ 1.333.
        float scale = Mathf.Max(screenAspect, imageAspect) / Mathf.Min(screenAspect, imageAspect);
        // Stored only after a successful calculation, so with no sprite Update keeps retrying.
        lastSprite = image.sprite;
        lastScreenRes = new Vector2(Screen.width, Screen.height);
        transform.localScale = Vector3.one * scale;

    }
}
