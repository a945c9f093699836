/*
 * Fills a container with one currency item per key of the world's currency table, cloned from an
 * inactive template kept inside the container.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIHUDCurrencies : MonoBehaviour {

	public GameObject Container;
	public GameObject CurrencyPrefab;

	private List<UISectionItemCurrency> _currencies;

	void Start() {
		_currencies = new List<UISectionItemCurrency>();

		CurrencyPrefab.SetActive(false);

		Clear();
		LoadCurrencies();
	}

	private void OnDestroy() {
		// Destroys each tracked item before dropping the list.
		foreach(var p in _currencies) {
			p.Destroy();
		}
		_currencies.Clear();
		_currencies = null;
	}

	void Clear() {		
		// Detaching the template keeps it from being destroyed with the other children; it is
		// reattached afterwards.
		CurrencyPrefab.transform.SetParent(null);
		GenUtil.DestroyChildren(Container.transform);
		CurrencyPrefab.transform.SetParent(Container.transform);
	}

	void LoadCurrencies() {
		foreach(var c in MF.Core.GM.WorldMgr.Currencies.Currencies) {
			GameObject btnObj = Instantiate(CurrencyPrefab, Container.transform);
			UISectionItemCurrency btn = btnObj.GetComponent<UISectionItemCurrency>();
			btn.SetCurrency(c.Key);
			btnObj.SetActive(true);
		}
	}
}
