/*
 * Opens the url set in the inspector when the required Button is clicked. Awake caches the Button
 * and Subscribe then adds the click listener, so Subscribe depends on Awake having run first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun
{
    [RequireComponent(typeof(Button))]
    public class ButtonUrlView : GameActor
    {
        Button _button;

        public String url;

        protected override void Awake()
        {
            base.Awake();
            _button = GetComponent<Button>();
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _button.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            Application.OpenURL(url);
        }
    }
}
