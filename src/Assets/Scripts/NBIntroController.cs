using UnityEngine;

/// <summary>
/// The studio logo window shown at start: shows the logo for LogoTime seconds, fades it out over FadeTime
/// (when the window has a CanvasGroup), then raises CBComplete and destroys the window.
/// </summary>
public class NBIntroController : MonoBehaviour
{
    public float LogoTime = 3f;
    public float FadeTime = 1f;

    public System.Action<NBIntroController> CBComplete;

    private CanvasGroup _canvasGroup;
    private float _time;
    private bool _complete;

    private void Start()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        _time = 0f;
        _complete = false;
    }

    private void Update()
    {
        if (_complete)
            return;

        // Unscaled time, so the logo keeps its timing when Time.timeScale is 0 or changed.
        _time += Time.unscaledDeltaTime;

        // Without a CanvasGroup, the logo ends at LogoTime with no fade. With LogoTime 3 and
        // FadeTime 1, alpha is 0.5 at 3.5 s and the window closes at 4 s.
        float fadeTime = _canvasGroup != null ? FadeTime : 0f;
        if (fadeTime > 0f && _time > LogoTime)
        {
            _canvasGroup.alpha = Mathf.Clamp01(1f - (_time - LogoTime) / fadeTime);
        }

        if (_time >= LogoTime + fadeTime)
        {
            // Set before the callback and Destroy, so no later Update raises CBComplete again.
            _complete = true;

            if (CBComplete != null)
                CBComplete(this);

            Destroy(gameObject);
        }
    }
}
