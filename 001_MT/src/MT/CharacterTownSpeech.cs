/*
 * Shows a timed speech bubble above a town character and keeps it on screen. PlaySpeech sets the
 * text and grows the bubble to fit it, then scales it in, holds it for a time based on text
 * length, scales it out and hides it. UpdateBubbleImpl places the bubble near the character's head
 * and clamps it inside the border. When clamping pushes the bubble away from the head, it changes
 * the bubble's pivot and which tip child is shown. Clicking the bubble focuses the town camera on
 * the speaker unless the character already lies inside the character border.
 */
namespace MT {

  using System.Collections;
  using System.Collections.Generic;
  using Melvezo;
  using UnityEngine;
  using UnityEngine.UI;

  public class CharacterTownSpeech : EntityBase {

    [SceneObject("UIRoot/TownCanvas"            )] private Canvas    townCanvas  ;
    [SceneObject("UIRoot/TownPanel/InteractionBubbleBorder")] private RectTransform bubbleBorder;
    [SceneObject("UIRoot/TownPanel/InteractionCharacterBorder")] private RectTransform characterBorder;
    [SceneObject("2DRoot/Camera"   )] private Camera     camera2D    ;
    [PrefabPool("Cutscene/TownCutscene/TownBubble", "UIRoot/TownPanel/BubbleGroup", "TownBubble")]
    private RectTransform bubble;

    /// <summary>
    /// Size limits are in the bubble's sizeDelta units. Width grows in steps of 15 from 80, so it
    /// reaches exactly 380. Height grows in steps of 25 from 60, so it reaches exactly 160.
    /// </summary>
    private const float BUBBLE_MIN_WIDTH = 80f;
    private const float BUBBLE_MIN_HEIGHT = 60f;
    private const float BUBBLE_MAX_WIDTH = 380f;
    private const float BUBBLE_MAX_HEIGHT = 160f;

    private const float BUBBLE_WIDTH_INCREMENT_FACTOR = 15f;
    private const float BUBBLE_HEIGHT_INCREMENT_FACTOR = 25f;

    private const float BUBBLE_MARGIN_X = 20f;
    private const float BUBBLE_MARGIN_Y = 47f;
    /// <summary>
    /// Room kept for the tip. It is also the tip's x offset before any shift.
    /// </summary>
    private const float BUBBLE_TIP_DEFAULT_OFFSET = 22f;
    /// <summary>
    /// UpdateBubbleImpl computes positions as if the pivot were this bottom-left corner.
    /// UpdateBubblePivot then corrects for the pivot it picks.
    /// </summary>
    private readonly static Vector2 BUBBLE_ORIGINAL_PIVOT = Vector2.zero;

    private const float BUBBLE_ALPHA_DURATION = 0.17f;
    private const float BUBBLE_SCALE_DURATION = 0.2f;
    private readonly static Vector3 BUBBLE_MIN_SCALE = new Vector3( 0.1f, 0.1f, 1f );
    /// <summary>
    /// The hold time starts at 3.35 s and grows by 0.7 s for each started block of 10 characters
    /// beyond 20.
    /// </summary>
    private const float BUBBLE_DEFAULT_ALIVE_DURATION = 3.35f;
    private const float BUBBLE_ALIVE_DURATION_INCREMENT_FACTOR = 0.7f;

    private const int BUBBLE_DEFAULT_TEXT_LENGTH = 20;
    private const int BUBBLE_TEXT_LENGTH_UNIT = 10;

    private Character character; 

    public void Initialize( Character character_ ) {
      // The bubble starts hidden until PlaySpeech shows it.
      BeginInitialize();

      character = character_;

      bubble.SetActive( false );

      EndInitialize();
    }

    protected override void OnCleanup() {
      // Once this is null, UpdateBubbleImpl does nothing.
      character = null;
    }

    #region Handler
    [Handler( "TownCanvas/TownBubble", ChoreScheme.Single )]
    private IEnumerator Handler( InputAssistant.Clicked msg ) {
      // Clicks on any other object are ignored.
      if( msg.GameObject != bubble.gameObject ) {
        yield break;
      }

      Vector2 screenSize = new Vector2( Screen.width, Screen.height ); 
 
      // Turns the character border's offsets into world space. offsetMax is added to the screen
      // size, so its values are read from the top-right corner.
      Vector3 min = camera2D.ScreenToWorldPoint( characterBorder.offsetMin * townCanvas.scaleFactor );
      Vector3 max = camera2D.ScreenToWorldPoint( characterBorder.offsetMax * townCanvas.scaleFactor + screenSize ); 
      Vector3 center = ( min + max ) / 2f;
      Vector3 size = max - min;

      // No camera move is needed when the character already fits in the border.
      if( character.CheckBoundsContainsRect( new Bounds( center, size ), true ) ) {
        yield break;
      }

      TownCameraController.SetCameraMode( TownCameraController.State.Focus );
      TownCameraController.FocusCharacter( character.CharacterId, camera2D.orthographicSize, Vector3.up, 0.7f );

      // The camera stays in focus mode for 0.8 s and then goes back to idle.
      yield return WaitFor.Seconds( 0.8f );

      TownCameraController.SetCameraMode( TownCameraController.State.Idle );
    }
    #endregion

    public IEnumerator PlaySpeech( string content ) {
      bubble.SetActive( true );
      // Draws this bubble on top of the other bubbles in its group.
      bubble.SetAsLastSibling();

      Text bubbleText = bubble.GetComponentInChildren<Text>();
      TextExForLocalize.SetText( bubbleText, content );
      // The bubble is resized before showing because PlayShowBubble places it using its current
      // width and height.
      ResizeBubble( bubble, bubbleText.GetComponent<RectTransform>() );

      yield return PlayShowBubble();

      yield return WaitFor.Seconds( CalcBubbleAliveDuration( content ) );
      yield return PlayHideBubble(); 

      bubble.SetActive( false );
    }

    public void UpdateBubble() {
      if( !bubble.GetActiveSelf() ) {
        return;
      }

      UpdateBubbleImpl();
    }

    public void SetBubbleActive( bool isActive ) {
      bubble.SetActive( isActive );
    }

    private IEnumerator PlayShowBubble() {
      var textCanvas = bubble.FindChildByName<CanvasGroup>( "Text" );
      // The text is hidden before the first frame so it can fade in while the bubble scales up.
      textCanvas.alpha = 0f;

      // Places the bubble before it grows from 0.1 scale.
      UpdateBubbleImpl();

      yield return TweenAnimation.Play(
        new List<TweenAnimation.Data>() {
          new TweenAnimation.Data() {
            AnimType = TweenAnimation.AnimationType.Scale,
            EasingFunc = Easing.BackOut,
            RectTr = bubble,
            ScaleFrom = BUBBLE_MIN_SCALE,
            ScaleTo = Vector3.one,
            Duration = BUBBLE_SCALE_DURATION,
          },
          new TweenAnimation.Data() {
            AnimType = TweenAnimation.AnimationType.Alpha,
            EasingFunc = Easing.SineIn,
            CanvasGroup = textCanvas,
            AlphaFrom = 0f,
            AlphaTo = 1f,
            Duration = BUBBLE_ALPHA_DURATION, 
          },
        }
      );
    }

    private IEnumerator PlayHideBubble() {
      yield return TweenAnimation.Play(
        new List<TweenAnimation.Data>() {
          new TweenAnimation.Data() {
            AnimType = TweenAnimation.AnimationType.Alpha,
            EasingFunc = Easing.SineOut,
            CanvasGroup = bubble.FindChildByName<CanvasGroup>( "Text" ),
            AlphaFrom = 1f,
            AlphaTo = 0f,
            Duration = BUBBLE_ALPHA_DURATION, 
          },
          new TweenAnimation.Data() {
            AnimType = TweenAnimation.AnimationType.Scale,
            EasingFunc = Easing.BackIn,
            RectTr = bubble,
            ScaleFrom = Vector3.one,
            ScaleTo = BUBBLE_MIN_SCALE,
            Duration = BUBBLE_SCALE_DURATION,
          },
        }
      );
    }

    /// <summary>
    /// Width is grown first, and height only after the width loop ends. A loop stops early only
    /// once the text's own rect reaches its preferred size. If that rect never grows with the
    /// bubble, the loop runs to the maximum.
    /// </summary>
    private void ResizeBubble( RectTransform bubble, RectTransform bubbleText ) { 
      bubble.sizeDelta = new Vector2( BUBBLE_MIN_WIDTH, BUBBLE_MIN_HEIGHT );
      
      while( bubble.sizeDelta.x < BUBBLE_MAX_WIDTH ) { 
        var curWidth = bubbleText.rect.size.x;
        var preferredWidth = LayoutUtility.GetPreferredWidth( bubbleText );  
        if( preferredWidth <= curWidth ) {
          break;
        }

        bubble.sizeDelta = new Vector2( 
          bubble.sizeDelta.x + BUBBLE_WIDTH_INCREMENT_FACTOR, 
          bubble.sizeDelta.y
        );
      }

      while( bubble.sizeDelta.y < BUBBLE_MAX_HEIGHT ) {
        var curHeight = bubbleText.rect.size.y;
        var preferredHeight = LayoutUtility.GetPreferredHeight( bubbleText ); 
        if( preferredHeight <= curHeight ) {
          break;
        }

        bubble.sizeDelta = new Vector2( 
          bubble.sizeDelta.x, 
          bubble.sizeDelta.y + BUBBLE_HEIGHT_INCREMENT_FACTOR
        );
      }
    }

    /// <summary>
    /// Example: 35 characters gives an overflow of 15, and ceil(1.5) = 2. That adds 2 × 0.7, so the
    /// total is 3.35 + 1.4 = 4.75 s.
    /// </summary>
    private float CalcBubbleAliveDuration( string content ) {
      float duration = BUBBLE_DEFAULT_ALIVE_DURATION;

      if( content.Length <= BUBBLE_DEFAULT_TEXT_LENGTH ) {
        return duration;
      }

      var overlapLen = content.Length - BUBBLE_DEFAULT_TEXT_LENGTH; 
      duration += Mathf.Ceil( overlapLen / (float)BUBBLE_TEXT_LENGTH_UNIT ) * BUBBLE_ALIVE_DURATION_INCREMENT_FACTOR;

      return duration;
    }

    private void UpdateBubbleImpl() {
      if( character == null ) {
        return;
      }

      // Screen points are divided by the canvas scale factor below to get canvas units.
      var screenHeadPoint = character.CalcScreenPoint( "head" );
      var screenMouthPoint = character.CalcScreenPoint( "mouth" ); 

      TipType curTipType = TipType.LB;
      float tipOffset = BUBBLE_TIP_DEFAULT_OFFSET;
      
      var screenWidth = Screen.width / townCanvas.scaleFactor;
      var screenHeight = Screen.height / townCanvas.scaleFactor;

      // The lowest allowed position leaves room for the bottom tip.
      var min = new Vector2(
        bubbleBorder.offsetMin.x, 
        bubbleBorder.offsetMin.y + BUBBLE_TIP_DEFAULT_OFFSET
      );

      // The highest allowed bottom-left corner keeps the whole bubble and its tip inside the
      // border.
      var max = new Vector2( 
        screenWidth + bubbleBorder.offsetMax.x - bubble.rect.width, 
        screenHeight + bubbleBorder.offsetMax.y - bubble.rect.height - BUBBLE_TIP_DEFAULT_OFFSET 
      );

      // The margins shrink as the camera zooms out because they scale by 2 / orthographicSize.
      var bubblePos = new Vector2(
        screenHeadPoint.x / townCanvas.scaleFactor + CalcBubbleMargin( BUBBLE_MARGIN_X ),
        screenHeadPoint.y / townCanvas.scaleFactor + CalcBubbleMargin( BUBBLE_MARGIN_Y )
      );  

      if( bubblePos.y < min.y ) {
        bubblePos.y = min.y;
      } else if( max.y < bubblePos.y ) {
        // If the top of the clamped bubble still sits under the mouth point, the tip is moved to
        // the top edge.
        var yMargin = screenMouthPoint.y / townCanvas.scaleFactor - bubble.rect.height;
        if( max.y < yMargin ) {
          curTipType = TipType.LT;
        }
        bubblePos.y = max.y;
      }

      if( bubblePos.x < min.x ) {
        bubblePos.x = min.x;
      } else if( max.x < bubblePos.x ) {
        // xMargin is how far past the right limit the bubble wanted to go.
        var xMargin = bubblePos.x - max.x; 
        
        // Example with width 200: an overflow of 50 is less than 100, so the left tip shifts right
        // to 72 and keeps pointing at the head.
        if( xMargin < bubble.rect.width / 2f ) { 
          tipOffset = xMargin + BUBBLE_TIP_DEFAULT_OFFSET;
        } else { 
          // A larger overflow moves the tip to the right side. LB becomes RB and LT becomes RT.
          // With overflow 150 the offset is 150 - 200 - 22 = -72. At 200 or more it is -22.
          curTipType = (TipType)( ( curTipType == TipType.LB ) ? TipType.RB : TipType.RT ); 
          tipOffset = xMargin < bubble.rect.width ? xMargin - bubble.rect.width : 0f; 
          tipOffset -= BUBBLE_TIP_DEFAULT_OFFSET; 
        }

        bubblePos.x = max.x;
      }

      bubble.anchoredPosition = bubblePos;
      // This must run after anchoredPosition is set, because it adjusts that value. Each update
      // computes the position from scratch, so the correction does not build up.
      UpdateBubblePivot( curTipType );
      UpdateBubbleTip( bubble, curTipType, tipOffset );
    }

    /// <summary>
    /// Changes the pivot and then shifts the position so the rect stays where the bottom-left
    /// calculation put it. Example: RB with width 200 gives an offset of (-200, 0), so
    /// anchoredPosition.x grows by 200.
    /// </summary>
    private void UpdateBubblePivot( TipType tipType ) { 
      Vector2 curPivot;

      switch( tipType ) {
        case TipType.LT:
          curPivot = new Vector2( 0f, 1f );
          break;

        case TipType.LB:
          curPivot = Vector2.zero;
          break;

        case TipType.RT:
          curPivot = Vector2.one;
          break;

        case TipType.RB:
          curPivot = new Vector2( 1f, 0f );
          break;

        // This is reached only with values outside the four declared members. The pivot is then
        // left unchanged.
        default:
          Debug.LogError( "유효하지 않은 말풍선 꼬리 타입입니다. type: " + tipType );
          return;
      }

      bubble.pivot = curPivot;

      var posOffsetFactor = BUBBLE_ORIGINAL_PIVOT - curPivot;
       
      var posOffset = new Vector2( posOffsetFactor.x * bubble.rect.size.x, posOffsetFactor.y * bubble.rect.size.y ); 
      
      bubble.anchoredPosition -= posOffset;
    }

    private void UpdateBubbleTip( RectTransform bubble, TipType type, float offset ) {
      string name;

      switch( type ) {
        case TipType.LT:
        case TipType.LB:
        case TipType.RT:
        case TipType.RB:
          // For example, LB selects the child named "TipLB".
          name = "Tip" + type;  
          break;

        default:
          Debug.LogError( "유효하지 않은 말풍선 꼬리 타입입니다. type: " + type );
          return;
      }

      var tipTr = bubble.Find( "Tip" );
      // With no "Tip" child the call does nothing.
      if( tipTr == null ) {
        return;
      }
 
      // Exactly the matching tip child is active with its x set to offset. Every other child is
      // turned off.
      foreach( Transform curObj in tipTr ) {
        if( curObj.name == name ) {
          var curRectTrans = curObj.RectTransform();
          var curPos = curRectTrans.anchoredPosition;
          curPos.x = offset;

          curRectTrans.anchoredPosition = curPos;
          curObj.SetActive( true );
        } else {
          curObj.SetActive( false );
        }
      }
    }

    private float CalcBubbleMargin( float margin ) {
      // An orthographicSize of 2 leaves the margin unchanged, and 4 halves it.
      var factor = 2f / camera2D.orthographicSize; 

      return margin * factor;
    }

    /// <summary>
    /// The pivots used are LT (0,1), LB (0,0), RT (1,1) and RB (1,0).
    /// </summary>
    public enum TipType {
      LT = 0,
      LB = 1,
      RT = 2,
      RB = 3,
    }
  }
}
