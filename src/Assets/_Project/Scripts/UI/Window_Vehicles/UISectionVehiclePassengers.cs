/*
 * Shows one label per passenger seat of the bound CVehiclePassengers. An empty seat gets an
 * empty-seat text with no icon; an occupied seat gets the passenger's entity, its name and a
 * boarded or waiting note. Colonists are named through UpdateColonistLabel with their
 * ColonistName, and other entities use their DisplayName. The boarded event rewrites only the
 * label at the given index, so the _passengerLabels array filled by Build must still match the
 * seats.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

    public class UISectionVehiclePassengers : UISectionContainer
    {
        CVehiclePassengers _vehiclePassengers;
        UISectionItemEntityLabel[] _passengerLabels;

        public override void Build()
        {
            base.Build();

            // The passengers component is bound and its boarded handler attached only once, on the
            // first Build.
            if (_vehiclePassengers == null)
            {
                _vehiclePassengers = _dataObject as CVehiclePassengers;
                _vehiclePassengers.CBColonistBoarded += OnColonistBoarded;
            }

            // There is one label per seat up to PassengerLimit; Passengers must hold at least that
            // many entries, with null standing for an empty seat.
            _passengerLabels = new UISectionItemEntityLabel[_vehiclePassengers.PassengerLimit];
            for (int i = 0; i < _vehiclePassengers.PassengerLimit; i++)
            {
                CVehiclePassenger passenger = _vehiclePassengers.Passengers[i];
                _passengerLabels[i] = _parentWin.AddItem("UI/SectionItems/UISectionItemEntityLabel", this) as UISectionItemEntityLabel;

                if (passenger == null)
                {
                    _passengerLabels[i].SetDescriptor(ExtString.Translate("uisec.passengerinfo.emptyseat"));
                    _passengerLabels[i].HideIcon();
                }
                else
                {
                    _passengerLabels[i].SetEntity(passenger.Parent);
                    _passengerLabels[i].ShowIcon();
                    GDColonist colonist = passenger.Parent as GDColonist;
                    // The cast gives null for non-colonist passengers, which go to the IsBoarded
                    // checks below.
                    if (colonist != null)
                    {
                        UpdateColonistLabel(passenger, colonist, i);
                    }
                    else if (passenger.IsBoarded())
                    {
                        // The status is appended after a newline as a smaller, colored second line
                        // of rich text.
                        _passengerLabels[i].SetDescriptor(passenger.Parent.DisplayName + "\n<color=#DDDD><size=12>" + ExtString.Translate("uisec.passengerinfo.boarded") + "</size></color>");
                    }
                    else
                    {
                        _passengerLabels[i].SetDescriptor(passenger.Parent.DisplayName + "\n<color=#DDDD><size=12>" + ExtString.Translate("uisec.passengerinfo.waiting") + "</size></color>");
                    }

                }
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            // Clearing the reference means a later Build would bind from _dataObject and attach
            // the handler again.
            _vehiclePassengers.CBColonistBoarded -= OnColonistBoarded;
            _vehiclePassengers = null;
        }

        /// <summary>
        /// Only the label at the given index is rewritten, through the colonist path.
        /// </summary>
        void OnColonistBoarded(CVehiclePassenger passenger, int index)
        {
            GDColonist colonist = passenger.Parent as GDColonist;
            UpdateColonistLabel(passenger, colonist, index);
        }

        /// <summary>
        /// The same two-line layout is used as for other entities, but with ColonistName as the
        /// first line.
        /// </summary>
        private void UpdateColonistLabel(CVehiclePassenger passenger, GDColonist c, int labelIndex)
        {
            if (passenger.IsBoarded())
            {
                _passengerLabels[labelIndex].SetDescriptor(c.ColonistName + "\n<color=#DDDD><size=12>" + ExtString.Translate("uisec.passengerinfo.boarded") + "</size></color>");
            }
            else
            {
                _passengerLabels[labelIndex].SetDescriptor(c.ColonistName + "\n<color=#DDDD><size=12>" + ExtString.Translate("uisec.passengerinfo.waiting") + "</size></color>");
            }
        }
    }
