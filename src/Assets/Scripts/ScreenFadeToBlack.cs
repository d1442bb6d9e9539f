/*
 * Fades this object's RawImage to black over half a second after SetBlack(true) and back after
 * SetBlack(false). SetBlack needs an enabled instance to have set the static reference.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenFadeToBlack : MonoBehaviour
{
    public static ScreenFadeToBlack instance;

    public float t;
    public bool isBlack;

    RawImage img;

    public static void SetBlack(bool b)
    {
        instance.isBlack = b;
    }

    private void OnEnable()
    {
        instance = this;
        img = GetComponent<RawImage>();
    }

    void Update()
    {
        t = Mathf.Clamp01(t + Time.deltaTime * 2 * (isBlack ? 1 : -1));
        img.color = new Color(0, 0, 0, t * 1);
    }
}
