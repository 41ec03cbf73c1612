/*
 * Fills the game settings from the GameConfig JSON text asset in Resources. It deserializes a
 * temporary GameData with Newtonsoft.Json and copies that object's values into this instance.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class GameData
{
    public string playerServerAddress;
    public string gameServerAddress;
    public List<string> correctMessages;
    public List<string> wrongMessages;
    public List<string> matchmakeMessages;

    public Dictionary<string, string> partyLogos = new Dictionary<string, string>();

    public void Init()
    {
        var jsonFile = Resources.Load("Configs/GameConfig", typeof(TextAsset));
        var gameData = JsonConvert.DeserializeObject<GameData>(((TextAsset)jsonFile).text);

        this.playerServerAddress = gameData.playerServerAddress;
        this.correctMessages = gameData.correctMessages;
        this.wrongMessages = gameData.wrongMessages;
        this.matchmakeMessages = gameData.matchmakeMessages;

        // Logos are added to the existing dictionary rather than replacing it. A second Init call
        // therefore meets keys that are already present, and Dictionary.Add throws.
        foreach (var d in gameData.partyLogos)
        {
            partyLogos.Add(d.Key, d.Value);
        }
    }
}
