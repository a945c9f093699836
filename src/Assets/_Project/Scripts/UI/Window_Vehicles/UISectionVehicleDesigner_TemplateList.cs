/*
 * Lists a "New Design" button, followed by a separator and a button for each vehicle template of
 * the planet map. Clicks are reported to the owner through the two public callbacks, and Destroy
 * clears both callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

    public class UISectionVehicleDesigner_TemplateList : UISectionContainer
    {
        /// <summary>
        /// These are assigned by the owner; each is invoked with a null check, so leaving one unset
        /// simply ignores that click.
        /// </summary>
        public Action<UISectionVehicleDesigner_TemplateList> CBNewTemplateClicked;
        public Action<UISectionVehicleDesigner_TemplateList, GDVehicleTemplate> CBTemplateClicked;

        public override void Build()
        {
            base.Build();

            UISectionItemButton btn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
            btn.SetDescriptor("New Design");
            btn.OnButtonClick += OnNewDesignBtnClicked;

            foreach (GDVehicleTemplate vt in Singleton<GameManager>.Instance.WorldMgr.GetPlanetMap().VehicleTemplates)
            {
                _parentWin.AddItem(UISectionItemType.Separator, this);
                UISectionItemVTBtn vtBtn = _parentWin.AddItem(UISectionItemType.VehicleTemplateBtn, this) as UISectionItemVTBtn;
                vtBtn.VehicleTemplate = vt;
                // Templates are matched back by CustomName, which is copied into the button's
                // CustomData.
                vtBtn.CustomData = vt.CustomName;
                vtBtn.OnButtonClick += OnTemplateButtonClicked;
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            // Clearing the callbacks stops the section from calling the owner, and drops its
            // references to the owner's handlers, once the section is destroyed.
            CBNewTemplateClicked = null;
            CBTemplateClicked = null;
        }

        private void OnNewDesignBtnClicked(UISectionItemButton btn)
        {
            CBNewTemplateClicked?.Invoke(this);
        }

        private void OnTemplateButtonClicked(UISectionItemVTBtn btn)
        {
            // Every template whose CustomName equals the button's data fires the callback, so
            // templates sharing a name invoke it once each.
            foreach (GDVehicleTemplate vt in Singleton<GameManager>.Instance.WorldMgr.GetPlanetMap().VehicleTemplates)
            {
                if(vt.CustomName == btn.CustomData)
                {
                    CBTemplateClicked?.Invoke(this, vt);
                }
            }
        }
    }
