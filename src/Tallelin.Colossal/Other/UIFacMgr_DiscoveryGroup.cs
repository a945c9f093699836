/*
 * Builds one discovery group panel in the facility manager: a header, then one item button for
 * each discovery item whose GroupID equals the group's Name. Each item's selection is forwarded
 * through CBItemSelected. Init must run before DeselectAll, because Init creates the item list.
 */
using UnityEngine; 
using UnityEngine.UI; 
using System.Collections.Generic;


public class UIFacMgr_DiscoveryGroup : MonoBehaviour 
{
	public Text HeaderText; 
	public GameObject ContentArea;
	public GameObject ItemTemplate;

	private List<UIFacMgr_DiscoveryItem> _discoveryItems;
	private GDDiscoveryGroup _group; 

	/// <summary>
	/// Raised with the item chosen by any button in this group.
	/// </summary>
	public System.Action<UIFacMgr_DiscoveryItem>CBItemSelected; 

	public void Init( GDDiscoveryGroup group )
	{
		_group = group; 
		HeaderText.text = _group.DisplayName;
		_discoveryItems = new List<UIFacMgr_DiscoveryItem>(); 
		BuildItemButtons();
	}

	void BuildItemButtons()
	{
		// The template stays inactive; each clone is activated after instantiation.
		ItemTemplate.SetActive(false);
		List<GameData> items = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDDiscoveryItem));
		foreach(GDDiscoveryItem item in items){
			// Entries that fail the cast come through as null and are skipped. So are items whose
			// GroupID is not this group's Name.
			if( item == null || item.GroupID != _group.Name)
				continue;

			GameObject instance = GameObject.Instantiate(ItemTemplate, ContentArea.transform);
			instance.SetActive(true);
			UIFacMgr_DiscoveryItem dItem = instance.GetComponent<UIFacMgr_DiscoveryItem>();
			dItem.Init(item); 
			dItem.CBItemSelected += this.OnItemSelected; 
			_discoveryItems.Add(dItem); 
		}
	}

	/// <summary>
	/// Clears the Selected flag on every item in this group.
	/// </summary>
	public  void DeselectAll()
	{
		foreach( UIFacMgr_DiscoveryItem dItem in _discoveryItems ) {
			dItem.Selected = false; 
		}
	}

	void OnItemSelected( UIFacMgr_DiscoveryItem item )
	{
		if( CBItemSelected != null ) {
			CBItemSelected( item ); 
		}
	}
}
