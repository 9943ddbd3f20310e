/*
 * Drives the unlock area of character selection. Each time a character is focused or a refresh is
 * requested, it hides every button and shows one, chosen from ownership, network state and a
 * Facebook property. The unlock button buys the focused character through the store manager. A
 * successful purchase, like the select button, marks the character selected, redraws the buttons,
 * raises characterSelected and hides the selection screen. A failed purchase shows the no-internet
 * panel.
 */
using TabTale.Plugins.Ilrd;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Text = UnityEngine.UI.Text;

namespace TabTale.RunnerCore.OlympicRun
{
  public class UnlockButtonView : GameView, IRefreshable
  {

    [Header("Styles")]
    public Button btnUnlock;
    public Button btnSelect;
    public Image btnSelected;
    public Button btnOffline;
    public Button btnLocked;
    public Button btnFacebook;

    [Header("UI")]
    public Text btnUnlockPriceText;
    public Text characterNameText;

    public RectTransform NoInternetPanel;

    [Inject]
    public ItemConfigModel itemConfigModel { get; set; }

    [Inject]
    public InventoryStateModel inventoryStateModel { get; set; }

    [Inject]
    public IAPConfigModel iapConfigModel { get; set; }

    [Inject]
    public IBillingService billingService { get; set; }

    [Inject]
    public NetworkCheck networkCheck { get; set; }

    [Inject]
    public IStoreManager storeManager { get; set; }

    // Use this for initialization
    void Start()
    {
      base.Start();

      // Both handlers are attached in Start, so the view reacts to focus changes only after it has
      // started.
      CharacterSelection.Core.characterFocusedEvent += OnCharacterChanged;
      CharacterSelection.Core.refreshEvent += Refresh;

      Subscribe();
    }

    public void OnCharacterChanged(CharacterData charactedData)
    {
      DisableAllButtons();

      characterNameText.text = charactedData.itemConfigData.name;

      // Checks run in this order and the first match wins: owned (Selected if in use, else
      // Select), offline, Facebook property, then Unlock. E.g. an unowned character with a
      // Facebook property while offline shows Offline, not Facebook.
      if (charactedData.itemData != null)
      {
        if (charactedData.inUse)
        {
          btnSelected.gameObject.SetActive(true);
        }

        else
        {
          btnSelect.gameObject.SetActive(true);
        }

        return;
      }

      if (!networkCheck.HasInternetConnection())
      {
        btnOffline.gameObject.SetActive(true);
        return;
      }

      // A property with id "Facebook" being present is enough; its value is not read.
      GenericPropertyData itemProperty = charactedData.itemConfigData.properties.FirstOrDefault(x => x.id == "Facebook");

      if (itemProperty != null)
      {

        btnFacebook.gameObject.SetActive(true);
        return;
      }


      btnUnlock.gameObject.SetActive(true);

      // The price text is written only when the character has an IAP config id.
      if (!string.IsNullOrEmpty(charactedData.itemConfigData.iapConfigId))
      {
        btnUnlockPriceText.text = GetLocalizedPrice(charactedData.itemConfigData.id);
      }
    }

    public void DisableAllButtons()
    {
      btnUnlock.gameObject.SetActive(false);
      btnSelect.gameObject.SetActive(false);
      btnSelected.gameObject.SetActive(false);
      btnOffline.gameObject.SetActive(false);
      btnLocked.gameObject.SetActive(false);
      btnFacebook.gameObject.SetActive(false);
    }

    public void onCharacterUnlockTap()
    {
      // The character bought is the one focused at the tap, even if another is focused when the
      // purchase resolves.
      ItemConfigData itemConfigData = CharacterSelection.Core.currentCharacter.itemConfigData;
      storeManager.BuyItem(itemConfigData.id).Done(delegate (BuyItemResult result) {
        OnPurchaseResolved(result, itemConfigData);
      });
    }

    public void OnPurchaseResolved(BuyItemResult buyItemResult, ItemConfigData itemConfigData)
    {
      // A result without purchaseIAPResult, or with a code other than the three listed, does
      // nothing; Cancelled is ignored.
      if (buyItemResult.purchaseIAPResult != null)
      {
        switch (buyItemResult.purchaseIAPResult.result)
        {
          case PurchaseIAPResultCode.Success:
            {
              OnPurchaseSuccesful(itemConfigData);
              break;
            }

          case PurchaseIAPResultCode.Cancelled:
            {
              break;
            }

          case PurchaseIAPResultCode.Failed:
            {
              OnPurchaseFailed();
              break;
            }
        }
      }
    }

    public void OnPurchaseSuccesful(ItemConfigData itemConfigData)
    {
      // Connectivity is checked again after the purchase; when offline, the no-internet panel
      // shows and the character is not selected.
      if (!networkCheck.HasInternetConnection())
      {
        NoInternetPanel.gameObject.SetActive(true);
        return;
      }

      // SetSelected runs before the redraw, so the buttons are recomputed from the data after
      // selection.
      CharacterSelection.Core.SetSelected(itemConfigData.id);

      OnCharacterChanged(CharacterSelection.Core.charactersData[CharacterSelection.Core.currentNodeId]);


      EventManager.Events.characterSelected.Invoke();

      CharacterSelection.Core.HideScreen();
    }

    public void OnPurchaseCancelled()
    {
      NoInternetPanel.gameObject.SetActive(true);
    }

    public void OnPurchaseFailed()
    {
      NoInternetPanel.gameObject.SetActive(true);
    }

    public void onCharacterSelectTap()
    {
      CharacterSelection.Core.SetSelected(CharacterSelection.Core.currentCharacter.itemConfigData.id);

      OnCharacterChanged(CharacterSelection.Core.charactersData[CharacterSelection.Core.currentNodeId]);

      EventManager.Events.characterSelected.Invoke();

      CharacterSelection.Core.HideScreen();
    }

    public string GetLocalizedPrice(string itemConfigId)
    {
      // Maps the item config id to its IAP config id and then to the IAP id; any exception from
      // the billing service is logged as a warning, and "--" is returned instead.
      string iapId = iapConfigModel.GetIAPId(itemConfigModel.GetItem(itemConfigId).iapConfigId);
      string localizedPrice = "--";

      try
      {
        localizedPrice = billingService.GetLocalizedPriceString(iapId);
      }
      catch (System.Exception ex)
      {
        Debug.LogWarning("There was an exception while getting localized price: " + ex.ToString());
      }

      return localizedPrice;
    }

    public void Subscribe()
    {
      // Listeners are cleared first, so calling Subscribe again does not attach duplicates.
      btnUnlock.onClick.RemoveAllListeners();
      btnUnlock.onClick.AddListener(new UnityAction(onCharacterUnlockTap));

      btnSelect.onClick.RemoveAllListeners();
      btnSelect.onClick.AddListener(new UnityAction(onCharacterSelectTap));
    }

    public void Refresh()
    {
      OnCharacterChanged(CharacterSelection.Core.currentCharacter);
    }

    public void Unsubscribe()
    {
    }
  }
}
