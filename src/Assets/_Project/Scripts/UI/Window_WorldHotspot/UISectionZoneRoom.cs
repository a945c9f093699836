/*
 * Describes a room zone. When debug is on, it first adds a line with the zone name and instance
 * id. Without room data it shows a notice and an undefined header; otherwise the header gives the
 * room size and type, followed by five icon rows. UpdateInfo fills those rows: a warning for a
 * missing door and one for missing enclosing walls, and the decor, light and efficiency
 * percentages only when neither warning applies. Rows that don't apply are hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

    public class UISectionZoneRoom : UISectionContainer
    {
        CZoneRoom _roomZone;

        UISectionItemIconText _warnNoDoorLabel;
        UISectionItemIconText _warnWallsLabel;

        UISectionItemIconText _decorScore;
        UISectionItemIconText _lightScore;
        UISectionItemIconText _efficiencyScore;



        public override void Build()
        {
            base.Build();

            // The zone is bound from _dataObject on the first Build and kept on later Builds.
            if (_roomZone == null)
            {
                _roomZone = _dataObject as CZoneRoom;
            }

            if (MF.Core.GM.DebugMgr.DebugOn)
            {
                _parentWin.AddItem(UISectionItemType.Text, this)
                          .SetDescriptor(string.Format("Zone: {0}\nInstance Id: {1}", _roomZone.RoomZone.Name, _roomZone.RoomZone.InstanceID.ToString()));
            }

            // Without RoomData the icon rows are never created, which is why UpdateInfo is called
            // only in the other branch.
            if (_roomZone.RoomZone.RoomData == null)
            {
                _parentWin.AddItem(UISectionItemType.Text, this)
                          .SetDescriptor("No Valid Room Tiles In Zone Area");

                SetHeader("Undefined Room Zone");
            }
            else
            {
                SetHeader(string.Format("{0} {1}", _roomZone.RoomZone.RoomSize.ToString(), _roomZone.RoomZone.RoomData.DisplayName));

                _warnNoDoorLabel = (_parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText);
                _warnNoDoorLabel.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconWarning"));

                _warnWallsLabel = (_parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText);
                _warnWallsLabel.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconWarning"));

                _decorScore = (_parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText);
                _decorScore.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("StructCat", "IconCatFurniture"));

                _lightScore = (_parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText);
                _lightScore.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconSun"));

                _efficiencyScore = (_parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText);
                _efficiencyScore.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconEfficiency"));

                UpdateInfo();
            }
        }

        private void UpdateInfo()
        {
            // This records whether either warning is shown; any warning hides all three score
            // rows.
            bool warningPresent = false;
            if (!_roomZone.RoomZone.HasDoor)
            {
                _warnNoDoorLabel.SetDescriptor("Missing atleast one door");
                warningPresent = true;
            }
            else
            {
                _warnNoDoorLabel.Hide();
            }

            if (!_roomZone.RoomZone.HasEnclosingWalls)
            {
                _warnWallsLabel.SetDescriptor("Not enclosed by walls");
                warningPresent = true;
            }
            else
            {
                _warnWallsLabel.Hide();
            }


            if (!warningPresent)
            {
                // The P0 format shows a fraction as a whole percentage: a DecorAverage of 0.756
                // shows about "76%", with spacing depending on culture.
                _decorScore.SetDescriptor(string.Format("Decor: {0:P0}", _roomZone.RoomZone.DecorAverage));
                _lightScore.SetDescriptor(string.Format("Light Level: {0:P0}", _roomZone.RoomZone.LightLevel));
                _efficiencyScore.SetDescriptor(string.Format("Efficiency: {0:P0}", _roomZone.RoomZone.Efficiency));
            }
            else
            {
                _decorScore.Hide();
                _lightScore.Hide();
                _efficiencyScore.Hide();
            }
        }
    }
