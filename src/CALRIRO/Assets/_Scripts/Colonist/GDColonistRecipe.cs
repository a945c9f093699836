/*
 * A recipe that produces a colonist. OnLoaded reads the output colonist id and a model template
 * path. The tooltip, display name and icon are each taken from the game data found under that id,
 * falling back to the base recipe's values when the lookup returns null.
 */
using UnityEngine;

public class GDColonistRecipe : GDRecipe
{
	private string					_colonistOutputID;
	private string					_modelTemplatePath;

	public GDColonistRecipe()
	{
	}

	public override void 			OnLoaded()
	{
		base.OnLoaded ();

		_colonistOutputID = GetPropertyValue<string>("output_colonist");
		_modelTemplatePath = GetPropertyValue<string>("model_template_path");
	}

	public override string 			TooltipText
	{
		get
		{
			// The lookup is repeated on every property read; no result is cached.
			GameData cColonist = Singleton<GameManager>.Instance.GameDataDB.FindGameData(_colonistOutputID);
			if(cColonist != null)
			{
				return string.Format("{0}\n{1}", cColonist.DisplayName, cColonist.Description);
			}
			return base.TooltipText;
		}
	}

	public override string DisplayName 
	{
		get
		{
			GameData cColonist = Singleton<GameManager>.Instance.GameDataDB.FindGameData(_colonistOutputID);
			if(cColonist != null)
			{
				return cColonist.DisplayName;
			}			
			return base.DisplayName;
		}
	}

	public override Sprite SpriteIcon 
	{
		get 
		{
			GameData cColonist = Singleton<GameManager>.Instance.GameDataDB.FindGameData(_colonistOutputID);
			
			if(cColonist != null)
			{
				return cColonist.SpriteIcon;
			}
			
			return base.SpriteIcon;
		}
	}

	public string 					OutputColonistID												{get{return _colonistOutputID;}}
	public string 					ModelTemplatePath												{get{return _modelTemplatePath;}}
}
