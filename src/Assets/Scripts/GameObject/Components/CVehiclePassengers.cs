using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The seats of a surface vehicle (as many as its GDVehicle passenger count): colonists are assigned a seat
/// (PrepareForBoarding), then board when they reach the vehicle. When the vehicle goes away its boarded
/// passengers leave it (back to the facility) and waiting ones are released.
/// </summary>
public class CVehiclePassengers : EntityComponent
{
    private List<CVehiclePassenger> _passengers;

    public Action<CVehiclePassenger, int> CBColonistBoarded;       // <passenger, seat index>
    public Action<CVehiclePassengers> CBColonistAllBoarded;

    public CVehiclePassengers() : base()
    {
        _passengers = new List<CVehiclePassenger>();
    }

    public override string SectionUIClass { get { return "UISectionVehiclePassengers"; } }
    public override string SectionUIHeaderStrID { get { return "uisecheader.vehiclepassengers"; } }

    public override void OnInstanceCreated()
    {
        _passengers = new List<CVehiclePassenger>();
        CBColonistBoarded = null;
        CBColonistAllBoarded = null;
    }

    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();
        _passengers = new List<CVehiclePassenger>();
        EnsureSeats();
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);

        foreach (CVehiclePassenger p in _passengers)
        {
            if (p == null)
            {
                continue;
            }

            if (p.IsBoarded())
            {
                p.UnBoardVehicle();
            }
            else
            {
                p.TargetVehicle = null;
            }
        }

        for (int i = 0; i < _passengers.Count; i++)
        {
            _passengers[i] = null;
        }
        CBColonistBoarded = null;
        CBColonistAllBoarded = null;
    }

    /// <summary>
    /// Number of seats: the passenger count of the vehicle's data.
    /// </summary>
    public int PassengerLimit
    {
        get
        {
            ESurfaceVehicle vehicle = _parent as ESurfaceVehicle;
            if (vehicle == null || vehicle.VehicleData == null)
            {
                return _passengers.Count;
            }
            return vehicle.VehicleData.NumPassengers;
        }
    }

    /// <summary>
    /// One entry per seat, PassengerLimit entries (null: empty seat).
    /// </summary>
    public List<CVehiclePassenger> Passengers
    {
        get
        {
            EnsureSeats();
            return _passengers;
        }
    }

    private void EnsureSeats()
    {
        int limit = PassengerLimit;
        while (_passengers.Count < limit)
        {
            _passengers.Add(null);
        }
    }

    private int SeatOf(CVehiclePassenger passenger)
    {
        return _passengers.IndexOf(passenger);
    }

    /// <summary>
    /// Gives the passenger a seat and sends it to this vehicle. False when no seat is free.
    /// </summary>
    public bool PrepareForBoarding(CVehiclePassenger passenger)
    {
        if (passenger == null)
        {
            return false;
        }

        EnsureSeats();

        if (SeatOf(passenger) < 0)
        {
            int seat = _passengers.IndexOf(null);
            if (seat < 0)
            {
                Debug.LogError(this + " :: No free seat for passenger '" + passenger.Parent.DisplayName + "'");
                return false;
            }
            _passengers[seat] = passenger;
        }

        passenger.TargetVehicle = _parent as ESurfaceVehicle;
        return true;
    }

    /// <summary>
    /// The passenger boards (taking a seat first if it had none).
    /// </summary>
    public void BoardPassenger(CVehiclePassenger passenger)
    {
        if (passenger == null || !PrepareForBoarding(passenger))
        {
            return;
        }

        if (!passenger.IsBoarded())
        {
            passenger.BoardVehicle();
        }

        if (CBColonistBoarded != null)
        {
            CBColonistBoarded(passenger, SeatOf(passenger));
        }

        if (AllPassengersBoarded() && CBColonistAllBoarded != null)
        {
            CBColonistAllBoarded(this);
        }
    }

    /// <summary>
    /// Whether every seated passenger has boarded.
    /// </summary>
    public bool AllPassengersBoarded()
    {
        foreach (CVehiclePassenger p in _passengers)
        {
            if (p != null && !p.IsBoarded())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Whether no living colonist sits in the vehicle.
    /// </summary>
    public bool AllPassengersDead()
    {
        foreach (CVehiclePassenger p in _passengers)
        {
            if (p == null)
            {
                continue;
            }

            GDColonist colonist = p.Parent as GDColonist;
            if (colonist != null && !colonist.IsDead)
            {
                return false;
            }
        }
        return true;
    }
}
