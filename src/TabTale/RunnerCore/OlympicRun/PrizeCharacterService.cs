using System.Linq;

namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// The end-screen prize: a character the player does not own yet.
	/// </summary>
	public class PrizeCharacterService
	{
		[Inject]
		public CharacterService characterService { get; set; }

		[Inject]
		public InventoryStateModel inventoryStateModel { get; set; }

		public bool CanBuyAnotherCharacter()
		{
			return characterService.GetCharacterConfigs().Any(x => inventoryStateModel.GetItem(x.id) == null);
		}
	}
}
