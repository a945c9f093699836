/*
 * Recolors the parent's materials that use the recolor shader with up to three colors. Default
 * colors are loaded from XML, and the current colors are saved with each game. Colors are written
 * into each renderer's MaterialPropertyBlock as _Color1R, _Color2G and _Color3B. They are applied
 * when SetColor changes one and reapplied whenever the game object component reports a changed
 * block.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


public class CObjectColorChange : EntityComponent{
	private MaterialPropertyBlock _matColorBlock;
	private int			_numColors;
	private	Color[]		_colors;

	const string MFRecolorShader = "Mercury Fallen/MF_Standard_Recolor";
		
		
	public CObjectColorChange(){
	}
	
	public override void OnAddedToEntity(){
		base.OnAddedToEntity();
		if (_parent.IsTemplateObject) return;

		// Each instance copies the color array, so SetColor writes never reach the array this
		// component was configured with.
		if(_colors != null && _colors.Length > 0){
			Color[] dupColors = new Color[_colors.Length];
			for(int i=0; i<_colors.Length; i++){
				dupColors[i] = _colors[i];
			}
			_colors = dupColors;
		}
		_matColorBlock = new MaterialPropertyBlock();
	}

	public override void OnParentEntityCreated(){
		base.OnParentEntityCreated();
		ParentAsEntity.GameObjectComp.CBMaterialPropertiesChanged += OnMatPropertiesChanged;
	}

	public override void OnRemovedFromEntity(GameData OldParent){
		base.OnRemovedFromEntity(OldParent);
		GameEntity e = OldParent as GameEntity;
		if(e != null){
			e.UnregisterUpdateVisualsCallback(OnParentUpdateVisuals);
			if(e.GameObjectComp != null){
				e.GameObjectComp.CBMaterialPropertiesChanged -= OnMatPropertiesChanged;
			}
		}
	}
	
	public Color[] Colors{
		get{ return _colors; }
	}

	public void SetColor(Color c, int index){
		// Out-of-range indexes are ignored; the valid range is 0 to num_colors - 1.
		if(index < 0 || index >= _colors.Length) return;
		_colors[index] = c;
		UpdateMaterialColors();
	}

	private void OnParentUpdateVisuals(GameEntity parent){
		// Blueprints and unfinished builds keep their original colors.
		if(parent.IsBuildBlueprint || !parent.BuildInfo.IsDoneWork()) return;

		UpdateMaterialColors();
	}

	private void OnMatPropertiesChanged(Renderer renderer, MaterialPropertyBlock matPropertyBlock){
		UpdateMaterialBlock(renderer, matPropertyBlock);
	}

	private void UpdateMaterialColors(){
		if(_colors == null) return;

		foreach(KeyValuePair<Renderer, Material[]> kvp in ParentAsEntity.GameObjectComp.Materials){
			foreach(Material mat in kvp.Value){
				if(mat.shader.name == MFRecolorShader){
					// The current block is read first so the renderer's other properties are kept.
					kvp.Key.GetPropertyBlock(_matColorBlock);
					UpdateMaterialBlock(kvp.Key, _matColorBlock);
				}
			}
		}
	}

	private void UpdateMaterialBlock(Renderer renderer, MaterialPropertyBlock matPropertyBlock){
		// Colors past the third are stored but never applied.
		if(_numColors > 0){
			matPropertyBlock.SetColor("_Color1R", _colors[0]);
		}
		if(_numColors > 1){
			matPropertyBlock.SetColor("_Color2G", _colors[1]);
		}
		if(_numColors > 2){
			matPropertyBlock.SetColor("_Color3B", _colors[2]);
		}
		renderer.SetPropertyBlock(matPropertyBlock);
	}

	public override bool SetFromXml(XmlElement element){
		if(!base.SetFromXml(element)) return false;

		if(!XmlUtil.XmlNodeIntValue(element, "num_colors", out this._numColors)){
			Debug.LogError(this + " :: Error Loading Component Property 'num_colors'");
			// A missing or unreadable num_colors falls back to one color.
			this._numColors = 1;
		}
		this._colors = new Color[this._numColors];

		for(int i=0; i<this._numColors; i++){
			string valStr = string.Empty;
			if(XmlUtil.XmlNodeStringValue(element, "color_" + (i+1) + "_default", out valStr)){
				// Defaults come from color_1_default, color_2_default and so on, as hex strings
				// with alpha 1; missing entries stay at default Color, which is black with zero
				// alpha.
				this._colors[i] = GenUtil.HexStrToColor(valStr, 1.0f);
			}
		}
		return true;
	}

	public override void OnSaveGame(XmlWriter writer){
		base.OnSaveGame(writer);
		WriteSaveStartElement(writer);
		if(_numColors > 0)
			writer.WriteElementString("c1", ColorUtility.ToHtmlStringRGB(_colors[0]));
		if(_numColors > 1)
			writer.WriteElementString("c2", ColorUtility.ToHtmlStringRGB(_colors[1]));
		if(_numColors > 2)
			writer.WriteElementString("c3", ColorUtility.ToHtmlStringRGB(_colors[2]));
		writer.WriteEndElement();
	}

	public override void OnLoadGame(System.Xml.XmlNode node){
		base.OnLoadGame(node);
		XmlElement e = node as XmlElement;

		string valStr;
		// Only colors present in the save replace the XML defaults.
		if(_numColors > 0 && XmlUtil.XmlNodeStringValue(e, "c1", out valStr)){
			this._colors[0] = GenUtil.HexStrToColor(valStr, 1.0f);
		}
		if(_numColors > 1 && XmlUtil.XmlNodeStringValue(e, "c2", out valStr)){
			this._colors[1] = GenUtil.HexStrToColor(valStr, 1.0f);
		}
		if(_numColors > 2 && XmlUtil.XmlNodeStringValue(e, "c3", out valStr)){
			this._colors[2] = GenUtil.HexStrToColor(valStr, 1.0f);
		}
	}
}
