/*
 * Holds politician records read from the politicosConfig JSON text asset in Resources, keyed by
 * integer. Init deserializes a temporary PoliticosConfig and takes over its dictionary.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class PoliticosConfig
{
    public class Politico
    {
        public string name;
        public string image;
        public string attendance;
        public string yearsOfService;
        public string netWorth;
        public string educationQualification;
        public string educationalExtra;
        public string cabinetMinister;
        public string cabinetPosition;
        public string party;
        public string constituency;
        public string state;
        public int criminalCases;
        public int debates;
    }

    /// <summary>
    /// Null until Init runs. ViewCardsScreen uses only its Count and passes loop indexes 0 to
    /// Count-1 to GameCardLobby.Init, whatever the actual keys are.
    /// </summary>
    public Dictionary<int, Politico> politicos;

    public void Init()
    {
        var jsonFile = Resources.Load("Configs/politicosConfig", typeof(TextAsset));
        var gameData = JsonConvert.DeserializeObject<PoliticosConfig>(((TextAsset)jsonFile).text);

        // The reference is taken over directly, replacing any earlier dictionary.
        this.politicos = gameData.politicos;
    }
}
