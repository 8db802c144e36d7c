/*
 * Holds the set of registered inventory objects. The property returns the same set that register
 * and unregister change, and duplicate adds or absent removes do nothing.
 */
using System.Collections.Generic;

public class Inventory {
    private readonly HashSet<InventoryObject> _inventoryObjects = new HashSet<InventoryObject>();

    public HashSet<InventoryObject> InventoryObjects {
        get { return _inventoryObjects; }
    }

    public void RegisterInventoryObject(InventoryObject inventoryObject) {
        _inventoryObjects.Add(inventoryObject);
    }

    public void UnregisterInventoryObject(InventoryObject inventoryObject) {
        _inventoryObjects.Remove(inventoryObject);
    }
}
