/*
 * Plays an optional UI sound through the audio manager when the pointer enters, leaves or clicks
 * the element. Any clip left unassigned is simply skipped for its event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIElementAudio : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public AudioClip OnEnterAudio;
    public AudioClip OnExitAudio;
    public AudioClip OnClickAudio;

    public void OnPointerEnter(PointerEventData eventData) {
        if(OnEnterAudio != null) {
            MF.Core.GM.AudioMgr.PlayUIOneShot(OnEnterAudio, 1, 1);
        }
    }
    public void OnPointerExit(PointerEventData eventData) {
        if (OnExitAudio != null) {
            MF.Core.GM.AudioMgr.PlayUIOneShot(OnExitAudio, 1, 1);
        }
    }
    public void OnPointerClick(PointerEventData eventData) {
        if (OnClickAudio != null) {
            MF.Core.GM.AudioMgr.PlayUIOneShot(OnClickAudio, 1, 1);
        }
    }
}
