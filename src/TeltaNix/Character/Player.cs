/*
 * Serializable Item that adds the prefabs for a player's preview model, its portal and its in-game
 * object.
 */
using System;
using UnityEngine;
using TeltaNix.GameSave;

namespace TeltaNix.Character
{
    [Serializable]
    public class Player : Item
    {
        public GameObject previewPrefab;
        public GameObject portalPrefab;
        public GameObject playerPrefab; 
    }
}
