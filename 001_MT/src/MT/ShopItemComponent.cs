/*
 * Fills one shop entry's UI from a ShopItemSlot: background, item image, price, coin amount,
 * booster icons, title, tag and sale percent. Every optional reference is checked before use.
 * Setup must run first because the helpers read Row, Args and ShopItemType. Special offer and
 * piggy bank entries that have a TimerText start a once-per-second countdown chore, which CleanUp
 * stops.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;
using Font = UnityEngine.Font;
using Image = UnityEngine.UI.Image;

namespace MT {
public class ShopItemComponent : MonoBehaviour {

[SerializeField] public Transform FirstBg;
[SerializeField] public Transform NormalBg;
[SerializeField] public Text PriceText;
[SerializeField] public Text CoinText;

[SerializeField] public Image RocketAndButterFly;
[SerializeField] public Text RocketAndButterFlyCount;
[SerializeField] public Image Bomb;
[SerializeField] public Text BombCount;
[SerializeField] public Image Cube;
[SerializeField] public Text CubeCount;
[SerializeField] public Image Eraser;
[SerializeField] public Text EraserCount;

[SerializeField] public Image Scissors;
[SerializeField] public Text ScissorsCount;
[SerializeField] public Image Hammer;
[SerializeField] public Text HammerCount;
[SerializeField] public Image Eraser2;
[SerializeField] public Text Eraser2Count;
[SerializeField] public Text ItemName;
[SerializeField] public Transform MostPopularTag;
[SerializeField] public Transform BestValueTag;
[SerializeField] public Transform SaleTag;

[SerializeField] public List<Image> ItemImages = new List<Image>();
[SerializeField] public Text SalePercent;
[SerializeField] public Text TimerText;
public PayItemRow Row;
public BillingModule.PayItemArgs Args;
public ShopItemType ShopItemType;

Chore timerChore;


public void Setup(ShopItemSlot slot) {
  Row = slot.Row;
  Args = slot.PayItemArgs;
  ShopItemType = slot.ShopItemType;

  SetupBg(slot.SpecialBg);
  SetItemImage(Args.ShopImage);
  // When there is no store product, the price falls back to "$" plus the table price. Otherwise
  // the product's localized price string is shown.
  TextExForLocalize.SetText(PriceText, slot.Product == null ? ("$" + slot.Row.Price) : slot.Product.LocalizedPrice);
  // A piggy bank entry shows the coins collected so far instead of the row's total coin.
  TextExForLocalize.SetText(CoinText, ShopItemType == ShopItemType.PiggyBank ? PiggyBankModule.CurrentCoin.ToString() : Row.TotalCoin.ToString());
  SetUpBoosters(Row);
  if (ItemName) {
    TextExForLocalize.SetText(ItemName, I18N.GetText(Args.Title));
  }
  SetupTag(Args.ShopTag);

  transform.FindChildByName<Button>("OkButton").enabled = true;

  SetupTimer();
}


public void CleanUp() {
  Smart.Cleanup(ref timerChore);
}


void SetUpBoosters(PayItemRow row) {
  // Rows choose between two booster layouts. When rocket/butterfly, bomb and cube are all zero and
  // scissors and hammer are not negative, the scissors/hammer/Eraser2 set is shown and the first
  // set is hidden. For example, Scissors=2 with Hammer=0 shows "x2" scissors and hides the hammer.
  // Any other row uses the first set. The count text is written even when its icon is hidden.
  if (row.RocketAndButterfly == 0 && row.Bomb == 0 && row.Cube == 0 && 0 <= row.Scissors && 0 <= row.Hammer) {
    if (Scissors) {
      Scissors.SetActive(row.Scissors != 0);
      ScissorsCount.SetActive(row.Scissors != 0);
      TextExForLocalize.SetText(ScissorsCount, "x" + row.Scissors);
    }
    if (Hammer) {
      Hammer.SetActive(row.Hammer != 0);
      HammerCount.SetActive(row.Hammer != 0);
      TextExForLocalize.SetText(HammerCount, "x" + row.Hammer);
    }
    if (Eraser2) {
      Eraser2.SetActive(row.Eraser != 0);
      Eraser2Count.SetActive(row.Eraser != 0);
      TextExForLocalize.SetText(Eraser2Count, "x" + row.Eraser);
    }
    if (RocketAndButterFly) {
      RocketAndButterFly.SetActive(false);
    }
    if (Bomb) {
      Bomb.SetActive(false);
    }
    if (Cube) {
      Cube.SetActive(false);
    }
    if (Eraser) {
      Eraser.SetActive(false);
    }

    // This return keeps the first layout from running and re-enabling the hidden icons.
    return;
  }

  if (RocketAndButterFly) {
    RocketAndButterFly.SetActive(row.RocketAndButterfly != 0);
    RocketAndButterFlyCount.SetActive(row.RocketAndButterfly != 0);
    TextExForLocalize.SetText(RocketAndButterFlyCount, "x" + row.RocketAndButterfly);
  }
  if (Bomb) {
    Bomb.SetActive(row.Bomb != 0);
    BombCount.SetActive(row.Bomb != 0);
    TextExForLocalize.SetText(BombCount, "x" + row.Bomb);
  }
  if (Cube) {
    Cube.SetActive(row.Cube != 0);
    CubeCount.SetActive(row.Cube != 0);
    TextExForLocalize.SetText(CubeCount, "x" + row.Cube);
  }
  if (Eraser) {
    Eraser.SetActive(row.Eraser != 0);
    EraserCount.SetActive(row.Eraser != 0);
    TextExForLocalize.SetText(EraserCount, "x" + row.Eraser);
  }
  if (Scissors) {
    Scissors.SetActive(false);
  }
  if (Hammer) {
    Hammer.SetActive(false);
  }
  if (Eraser2) {
    Eraser2.SetActive(false);
  }
}


/// <summary>
/// For normal items, only the image at index is shown, so an out-of-range index hides them all.
/// Special offers always show the first image. Piggy bank ignores index and needs at least three
/// images: image 1 shows below ArgMax, image 2 shows at exactly ArgMax, and above ArgMax both stay
/// hidden.
/// </summary>
void SetItemImage(int index) {
  if (ShopItemType == ShopItemType.Normal) {
    for (var i = 0; i < ItemImages.Count; i++) {
      ItemImages[i].SetActive(i == index);
    }
  } else if (ShopItemType == ShopItemType.SpecialOffer) {
    for (var i = 0; i < ItemImages.Count; i++) {
      ItemImages[i].SetActive(i == 0);
    }
  } else if (ShopItemType == ShopItemType.PiggyBank) {
    ItemImages[0].SetActive(false);
    ItemImages[1].SetActive(PiggyBankModule.CurrentCoin < Row.ArgMax);
    ItemImages[2].SetActive(PiggyBankModule.CurrentCoin == Row.ArgMax);
  }
}

void SetupBg(bool specialBg) {
  // FirstBg is used only when it exists and the slot asks for a special background. Every other
  // case falls back to NormalBg.
  if (FirstBg && specialBg) {
    FirstBg.SetActive(true);
    if (NormalBg) {
      NormalBg.SetActive(false);
    }
  } else {
    if (FirstBg) {
      FirstBg.SetActive(false);
    }
    if (NormalBg) {
      NormalBg.SetActive(true);
    }
  }
}

/// <summary>
/// Tags match exact strings, so a null or unknown tag hides all three. A discount of 0 clears the
/// percent text instead of showing "0%".
/// </summary>
void SetupTag(string t) {
  if (MostPopularTag) {
    MostPopularTag.SetActive(t == "mostPopular");
  }
  if (BestValueTag) {
    BestValueTag.SetActive(t == "bestValue");
  }
  if (SaleTag) {
    SaleTag.SetActive(t == "sale");
  }
  if (SalePercent) {
    TextExForLocalize.SetText(SalePercent, Args.Discount == 0 ? string.Empty : Args.Discount + "%");
  }
}

void SetupTimer() {
  if (TimerText && ShopItemType != ShopItemType.Normal) {
    timerChore = Chore.Execute(TimerChore);
  }
}

/// <summary>
/// Refreshes every game second and ends when UpdateTime reports there is no remaining time text.
/// </summary>
IEnumerator TimerChore() {
  while (true) {
    if (!UpdateTime()) {
      yield break;
    }
    yield return WaitFor.GameSeconds(1f);
  }
}

/// <summary>
/// Returns false, and blanks the text, when the matching module is missing or its remaining-time
/// text is empty. Normal items give an empty string here.
/// </summary>
bool UpdateTime() {
  var timerString = string.Empty;
  if (ShopItemType == ShopItemType.SpecialOffer) {
    var module = GameSystem.FindModule<SpecialOfferModule>();
    if (module != null) {
      timerString = module.GetSpecialOfferRemainTimeText();
    }
  } else if (ShopItemType == ShopItemType.PiggyBank) {
    var module = GameSystem.FindModule<PiggyBankModule>();
    if (module != null) {
      timerString = module.GetRemainTimeText();
    }
  }

  if (!timerString.IsNullOrEmpty()) {
    TextExForLocalize.SetText(TimerText, timerString);
    return true;
  }

  TextExForLocalize.SetText(TimerText, string.Empty);
  return false;
}
}
} // namespace MT
