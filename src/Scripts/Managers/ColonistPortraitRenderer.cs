/*
 * Renders colonist portraits one at a time. RequestPortrait queues colonists, and LateUpdate
 * starts a routine for the next one whenever none is active. The routine builds a temporary copy
 * of the colonist's model with skin, outfit colours, hair and accessories, then lights and frames
 * it on a dedicated layer. It renders the model into the colonist's texture and copies that into a
 * sprite. The active colonist field is the busy flag: it is cleared only when the routine
 * finishes, which lets the next queued colonist start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ColonistPortraitRenderer : MonoBehaviour {

	public Camera PortraitCamera;
	public GameObject PortraitContainer;

	private Queue<GDColonist> _portraitQueue = null;
	private GDColonist _activeColonistForPortrait = null;

	public void Destroy() {
		if (_portraitQueue != null) _portraitQueue.Clear();
		Destroy(gameObject);
	}

    public void RequestPortrait(GDColonist c) {
		if (_portraitQueue == null) _portraitQueue = new Queue<GDColonist>();

		// Duplicates are skipped only while they wait in the queue, so a colonist whose portrait
		// is already being made can be queued again.
		if (!_portraitQueue.Contains(c))
			_portraitQueue.Enqueue(c);
    }

	void LateUpdate () {
		if (_portraitQueue == null) return;

		if (_activeColonistForPortrait == null && _portraitQueue.Count > 0) {
			_activeColonistForPortrait = _portraitQueue.Dequeue();

			new YieldRoutine(HandleActiveColonistPortrait(), true);
		}
	}

	IEnumerator HandleActiveColonistPortrait() {
		if (_activeColonistForPortrait == null) yield break;

		GameEntity portraitColonist = new GameEntity();

        EColonist colonistEntityRef = MF.Core.GM.DB.FindDataByType<EColonist>(_activeColonistForPortrait.EntityId);
        // The model path comes from the colonist's entity definition. A CAnimation is added so the
        // model can play its idle clip.
        portraitColonist.AddComponent(new CGraphicModel(colonistEntityRef.FindComponent<CGraphicModel>().ResourcePath, CGraphicModel.EConnectedType.Single));
        CAnimation _animation = portraitColonist.AddComponent(new CAnimation()) as CAnimation;

        portraitColonist.OnCreated();
		portraitColonist.UpdateVisuals();

		portraitColonist.GameObjectComp.GameObject.transform.SetParent(PortraitContainer.transform);
		portraitColonist.GameObjectComp.GameObject.transform.localPosition = Vector3.zero;

        if (_activeColonistForPortrait.Group.HasSkin)
            portraitColonist.GameObjectComp.SetMaterialColor("_SkinColor", GenUtil.HexStrToColor(_activeColonistForPortrait.SkinHexColor));

        if (_activeColonistForPortrait.NumOutfitColors > 0) {
            // Material properties are numbered from 1 while colours are indexed from 0. With two
            // colours, _OutfitColor1 gets colour 0 and _OutfitColor2 gets colour 1.
            for (int i = 1; i < (_activeColonistForPortrait.NumOutfitColors + 1); i++) {
				Color col = _activeColonistForPortrait.GetOutfitColor(i - 1);
                portraitColonist.GameObjectComp.SetMaterialColor("_OutfitColor" + i, col);
            }
        }

		CAttachPoint headPoint = colonistEntityRef.FindComponent<CAttachPoint>("head");
		Transform attachTransform = null;
		// Hair and accessories are attached only when the definition has a 'head' attach point.
		// The bone is found by its path under the model.
		if (headPoint != null)
			attachTransform = portraitColonist.GameObjectComp.GameObject.transform.Find(headPoint.BonePath);

        if (_activeColonistForPortrait.Group.HasHair && !string.IsNullOrEmpty(_activeColonistForPortrait.HairEntityId) && headPoint != null) {
			EHair hair = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(_activeColonistForPortrait.HairEntityId) as EHair;
            hair.SetHairColor(_activeColonistForPortrait.HairHexColor);
			hair.UpdateVisuals();
			hair.AttachToEntity(portraitColonist, attachTransform);
        }

		foreach (string accessoryId in _activeColonistForPortrait.AccessoryIds) {
			if (string.IsNullOrEmpty(accessoryId) || headPoint == null) continue;

			EColonistAccessory accessory = MF.Core.GM.DB.GetInstanceOf(accessoryId) as EColonistAccessory;
            accessory.SetHairColor(_activeColonistForPortrait.HairHexColor);
			accessory.UpdateVisuals();
			accessory.AttachToEntity(portraitColonist, attachTransform);
		}

		_animation.ParentAsEntity.GameObjectComp.GameObject.GetComponent<Animation>().Play("Idle");

        GameObject LightGO = new GameObject("ColonistCameraLight");
        Light light = LightGO.AddComponent<Light>();
        light.type = LightType.Directional;
        light.color = new Color(0.53f, 0.53f, 0.53f, 1.0f);
        // The light only affects objects on the portrait layer.
        light.cullingMask = 1 << GLookup.CAMERA_LAYER_COLONISTPORTRAIT;
        LightGO.transform.SetParent(portraitColonist.GameObjectComp.transform);
        LightGO.transform.localPosition = Vector3.zero;
        LightGO.transform.localRotation = Quaternion.Euler(14, 206, 7); // from side

        PortraitCamera.transform.localPosition = _activeColonistForPortrait.PortraitCameraOffset;
		PortraitCamera.transform.localRotation = Quaternion.Euler(_activeColonistForPortrait.PortraitCameraRotation);
		PortraitCamera.targetTexture = _activeColonistForPortrait.PortraitTexture;

		// Every transform, including the attached hair, accessories and light, is moved to the
		// portrait layer once all of them are in place.
		Transform[] colonistTransforms = portraitColonist.GameObjectComp.transform.GetComponentsInChildren<Transform>();
		foreach (Transform c in colonistTransforms)
			c.gameObject.layer = GLookup.CAMERA_LAYER_COLONISTPORTRAIT;

        yield return new YTWaitForSeconds(0.05f, true);

        PortraitCamera.Render();
        // ReadPixels copies from the active render texture. So the camera's target is made active
        // for the copy, and the previous one is restored afterwards.
        var prevRenderTexture = RenderTexture.active;
        RenderTexture.active = PortraitCamera.targetTexture;
        Texture2D portraitTexture = new Texture2D(PortraitCamera.targetTexture.width, PortraitCamera.targetTexture.height, TextureFormat.RGBA32, false);
        portraitTexture.ReadPixels(new Rect(0, 0, PortraitCamera.targetTexture.width, PortraitCamera.targetTexture.height), 0, 0);
        portraitTexture.Apply();
        RenderTexture.active = prevRenderTexture;

        // The sprite uses the 128 by 128 region from the lower-left corner with a centred pivot,
        // so the target texture must be at least that size.
        _activeColonistForPortrait.PortraitSprite = Sprite.Create(portraitTexture, new Rect(0,0,128,128), Vector2.one * 0.5f);
		_activeColonistForPortrait.PortraitTexture = PortraitCamera.targetTexture;
		// Detaching the target leaves the camera free for the next colonist, which sets its own
		// texture.
		PortraitCamera.targetTexture = null;

		portraitColonist.Destroy();
		portraitColonist = null;
		_activeColonistForPortrait = null;
    }
}
