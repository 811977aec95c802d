/*
 * Reads the game catalogue from the `gd` resource with `BinaryFormatter` and rebuilds its lookups.
 * The save method writes `Assets/Resources/gd.bytes`, the same resource.
 */
using UnityEngine;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public class GameDataLoader
{
    public static GameData getGameData()
    {
        GameData d = null;
        var textAsset = Resources.Load("gd") as TextAsset;
        if (textAsset != null)
        {
            MemoryStream stream = new MemoryStream(textAsset.bytes);
            var binFormatter = new BinaryFormatter();
            d = binFormatter.Deserialize(stream) as GameData;
            // Needed because `reqInfos` and `levelRestricted` are not serialized.
            d.PrepareRefs();
            return d;
        }
        return null;
    }

    public static void saveGameData(GameData d)
    {
        var bf = new BinaryFormatter();
        var file = File.Open("Assets/Resources/gd.bytes", FileMode.Create);
        bf.Serialize(file, d);
        file.Close();
    }
}
