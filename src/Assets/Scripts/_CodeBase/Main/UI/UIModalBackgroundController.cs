/*
 * Modal background whose Start uses iTween to animate its material's _Size value from 0 to 2.5
 * over one second. Show and Hide switch the image, its raycast blocking and the overlay together.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIModalBackgroundController : MonoBehaviour
{
  public Image BackgroundImage;
  public GameObject OverlayGroup;

  void Start()
  {
    iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 2.5f, "time", 1.0f, "onupdate", "OnFadeIn"));
  }

  void OnFadeIn(float value)
  {
    if(BackgroundImage.material == null)
      return;

    BackgroundImage.material.SetFloat("_Size", value);
  }

  public void Hide()
  {
    BackgroundImage.enabled = false;
    BackgroundImage.raycastTarget = false;
    OverlayGroup.SetActive(false);
  }

  public void Show()
  {
    BackgroundImage.enabled = true;
    BackgroundImage.raycastTarget = true;
    OverlayGroup.SetActive(true);
  }

}
