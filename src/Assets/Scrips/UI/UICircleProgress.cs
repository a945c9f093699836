/*
 * Shows a progress value from 0 to 1 as an image fill amount and as a rounded percentage, skipping
 * any element that is unset. For example, 0.456 shows 46%.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICircleProgress : MonoBehaviour
{
    public Image ProgressImage;
    public Text PercentText;
    [Range(0f, 1f)]
    public float Progress;

    private void OnEnabled() {
        this.UpdateVisuals();
    }

    public void SetProgress(float progress) {
        this.Progress = progress;
        this.UpdateVisuals();
    }

    private void UpdateVisuals() {
        if (this.ProgressImage != null) {
            this.ProgressImage.fillAmount = Progress;
        }
        if (this.PercentText != null) {
            this.PercentText.text = Mathf.RoundToInt(this.Progress * 100f) + "%";
        }
    }
}
