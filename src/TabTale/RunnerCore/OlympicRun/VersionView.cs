/*
 * Shows a fixed version string in the Text on the same object; Awake caches the component that
 * Start writes to.
 */
using UnityEngine;
using UnityEngine.UI;
namespace TabTale.RunnerCore.OlympicRun 
{
    public class VersionView : GameActor
    {   
        private Text _text;
        
        protected override void Awake () {
            base.Awake();
            _text = GetComponent<Text>();
        }
        protected override void Start () {
            base.Start();
            _text.text = "1.0.6";
        }
    }
}
