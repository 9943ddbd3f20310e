/*
 * Holds one selectable character's item config, its inventory entry and its model, and shows a
 * checkmark above the model when the character is owned. The checkmark is loaded from Resources on
 * the first assignment to owned, so model must be set before owned.
 */
using UnityEngine;
using TabTale.RunnerCore.OlympicRun;
using TabTale;

public class CharacterData : GameView
{
    public bool inUse;

    public ItemConfigData itemConfigData;
    public ItemData itemData;

    Transform _model;
    public Transform model
    {
        get { return _model; }
        set
        {
            _model = value;
            // The renderer cache is refreshed on every assignment and includes all MeshRenderers
            // under the new model.
            meshRenderers = _model.GetComponentsInChildren<MeshRenderer>();
        }
    }

    MeshRenderer[] meshRenderers;

    public Transform checkmark;

    private bool _owned = true;
    public bool owned
    {
        get
        {
            return _owned;
        }
        set
        {
            if (checkmark == null)
            {
                // The checkmark is built on the first set only. It is placed five units up in the
                // model's parent space and then reparented to the model, keeping that pose.
                checkmark = (Instantiate(Resources.Load(checkmarkAssetPath)) as GameObject).transform;
                checkmark.parent = model.parent;
                checkmark.localPosition = Vector3.up * 5;
                checkmark.localRotation = Quaternion.identity;
                checkmark.parent = model;
            }

            _owned = value;

            checkmark.gameObject.SetActive(_owned);
        }
    }

    static string checkmarkAssetPath = "General/Checkmark";
}
