using System.Collections;
using static Enums;

/// <summary>
/// Spreads copies of its parent entity into neighboring cells at random intervals. It stops
/// spreading while enough matching neighbors surround it.
/// </summary>
public class CReplicatable : EntityComponent {
    // Chance that this entity will replicate once allowed to
    private float _replicateChance = 0.2f;

    // Max number of neighbors this replicatable can have (not counting diagonals)
    private int _maxNeighbors = 3;

    // Minimum amount of time between replication attempts, stored in seconds
    private int _minReplicateTimeSecs;

    // Maximum amount of time between replication attempts, stored in seconds
    private int _maxReplicateTimeSecs;

    // Indicates the direction the entity will be comapring for neighbors into
    private ECellNeighorDirection[] _directions;

    // Coroutine used for checking whether or not to replicate and then attempting so
    private YieldRoutine _replicateRoutine;

    public CReplicatable() { }

    public override void OnParentEntityCreated() {
        base.OnParentEntityCreated();

        // Only the four orthogonal directions, so copies are never placed diagonally.
        _directions = new ECellNeighorDirection[4];
        _directions[0] = ECellNeighorDirection.North;
        _directions[1] = ECellNeighorDirection.East;
        _directions[2] = ECellNeighorDirection.South;
        _directions[3] = ECellNeighorDirection.West;

        // Runs from creation until the component is removed.
        _replicateRoutine = new YieldRoutine(ReplicateRoutine());
    }

    public override void OnRemovedFromEntity(GameData OldParent) {
        base.OnRemovedFromEntity(OldParent);

        if(_replicateRoutine != null) {
            _replicateRoutine.Cancel();
            _replicateRoutine = null;
        }
    }

    private IEnumerator ReplicateRoutine() {
        // The int overload of Range excludes the max, e.g. 600 and 800 give a wait of 600 to 799
        // seconds.
        while(true) {

            // Yield for a random time between the min and max time specified
            yield return new YTWaitForSeconds(UnityEngine.Random.Range(_minReplicateTimeSecs, _maxReplicateTimeSecs));

            // Attempt to replicate based on the chance it can do so
            if(UnityEngine.Random.value <= _replicateChance) {
                AttemptReplication();
            }
        }
    }

    private void AttemptReplication() {
        // If for whatever reason this component is running and there is no primary cell found, early out
        if(ParentAsEntity == null || ParentAsEntity.PrimaryCell == null) { return; }

        // Count cell neighbors, we determine if a cell is neighbor by checking if it has an entity of the same type on it to itself
        int neighborCount = 0;

        foreach(Cell cell in ParentAsEntity.BorderCells) {
            if(cell.GetCellLayer(ParentAsEntity.CellLayer).HasEntity(ParentAsEntity)) {
                neighborCount++;
            }
        }

        // If we have too many neighbors already, do not continue
        if(neighborCount >= _maxNeighbors) { return; }

        // We want to add some randomness to the replication so shuffle the array randomly so
        // we can try replicating in a different direction each time
        _directions.Shuffle();

        // For each direction enumerated above, attempt to place a copy of the object (this cell's entity) in that location
        foreach(ECellNeighorDirection direction in _directions) {
            // Directions are shuffled in place, so the order carries over between attempts. Only
            // the first valid cell gets a copy, so one attempt adds at most one entity.
            Cell selectCell = ParentAsEntity.PrimaryCell.GetNeighbor(direction);

            if(selectCell == null) {
                continue;
            }

            // If the select cell is valid for placement, create a new instance of ourselvse, placed on the select cell
            if(ParentAsEntity.IsValidPosition(selectCell.WorldPosition)) {
                // A fresh instance of the parent's Name, placed and shown right away.
                GameEntity newObj = MF.Core.GM.DB.GetInstanceOf(ParentAsEntity.Name) as GameEntity;
                newObj.PlaceEntity(selectCell);
                newObj.UpdateVisuals();

                // If we have found a viable spot on this cycle and replicated, early out of the attempt
                break;
            }
        }
    }

    /// <summary>
    /// Missing values fall back to 600 s, 800 s, 0.5 and 3. These overwrite the field initializers,
    /// so the 0.2 chance only applies if this method is never run.
    /// </summary>
    public override bool SetFromXml(System.Xml.XmlElement element) {
        if(!base.SetFromXml(element)) { return false; }

        if(!XmlUtil.XmlNodeIntValue(element, "min_time", out _minReplicateTimeSecs)) {
            _minReplicateTimeSecs = 600;
        }

        if(!XmlUtil.XmlNodeIntValue(element, "max_time", out _maxReplicateTimeSecs)) {
            _maxReplicateTimeSecs = 800;
        }

        if(!XmlUtil.XmlNodeFloatValue(element, "chance", out _replicateChance)) {
            _replicateChance = 0.5f;
        }

        if(!XmlUtil.XmlNodeIntValue(element, "max_neighbors", out _maxNeighbors)) {
            _maxNeighbors = 3;
        }

        return true;
    }
}
