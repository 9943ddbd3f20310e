/*
 * Shows the currency count as text, and each time a coin is collected it scales the icon along
 * pulseCurve, running the pulse as a GameActor state until its timer ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// Subscribes to EventManager.Events.coinCollected and EventManager.Events.currencyIncreased, to poke the UI.
	/// </summary>
	public class PanelCurrencyView : GameActor 
	{		
		private Image _icon;
		private Text _text;
		
		public float pulseDuration = 1;
		public AnimationCurve pulseCurve;
		private float _pulseTimer;
		
		protected override void Start()
		{
			base.Start();		
			
			_icon = GetComponentInChildren<Image>();
			_text = GetComponentInChildren<Text>();	
		}
		
		public override void Subscribe()
		{
			base.Subscribe();
			EventManager.Events.coinCollected += OnCoinCollected;			
			EventManager.Events.currencyIncreased += OnCurrencyIncreased;			
		}
		
		public override void Unsubscribe()
		{
			base.Unsubscribe();
			EventManager.Events.coinCollected -= OnCoinCollected;
			EventManager.Events.currencyIncreased -= OnCurrencyIncreased;						
		}
		
		private void OnCoinCollected (Pickup currency)
		{
			EnterPulseState();
		}

		private void OnCurrencyIncreased(int currency)
		{
			// D3 pads to at least three digits, so 7 shows as "007" and 1234 shows as "1234".
			_text.text = currency.ToString("D3");
		}
		

		private void EnterPulseState()
		{
			// A new coin resets the timer, so overlapping pickups restart the pulse from the
			// curve's start.
			_pulseTimer = pulseDuration;
			AddState(Pulse);
		}
		
		private void Pulse()
		{
			// Unscaled time keeps the pulse running when Time.timeScale is 0 or slowed.
			_pulseTimer -= Time.unscaledDeltaTime;
			if(_pulseTimer < 0)
			{
				_pulseTimer = 0;
			}
			
			// The ratio runs from 0 to 1: with pulseDuration 1, 0.25 s after a coin the timer is
			// 0.75 and the curve is read at 0.25.
			float ratio = 1 - _pulseTimer / pulseDuration;
			float value = pulseCurve.Evaluate(ratio);
			
			_icon.transform.localScale = Vector3.one * value;
			
			if(_pulseTimer <= 0)
			{
				// The scale snaps back to one at the end, whatever the curve's last value.
				_icon.transform.localScale = Vector3.one;
				RemoveState(Pulse);
			}
		}
	}
}
