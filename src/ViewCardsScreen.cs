/*
 * Builds a horizontal carousel of lobby cards, one per configured politician, and scales each card
 * by its distance from the viewport centre while showing which card is nearest. Zenject injects
 * the config service and container first. Init fills the scroll content only once. OnScrollChanged
 * reruns the scaling on each scroll and once shortly after Start.
 */
using Facebook.Unity;
using Newtonsoft.Json;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ViewCardsScreen : MonoBehaviour
{
    public ScrollRect scrollView;
    public TextMeshProUGUI cardNumber;

    public AnimationCurve curve;

    GameConfigService gameConfigService;
    DiContainer container;

    bool IsInitialized = false;

    [Inject]
    public void PostConstructor(GameConfigService _gameConfigService, DiContainer _container)
    {
        gameConfigService = _gameConfigService;
        container = _container;
    }

    public void Init()
    {
        if (IsInitialized)
            return;

        // This default is kept only when there are no politicians. Otherwise each card overwrites
        // it, so the last card's width decides the padding.
        int padding = 350;

        for (int i = 0; i < gameConfigService.politicosConfig.politicos.Count; i++)
        {
            var cardLobby = container.Resolve<GameCardLobby>();
            cardLobby.Init(i);
            cardLobby.transform.SetParent(scrollView.content.transform, false);
            var rt = (RectTransform)cardLobby.transform;
            var width = rt.rect.width / 2;
            var viewWidth = scrollView.viewport.rect.width / 2;
            // The padding is half the viewport width minus half the card width, so the end cards
            // can sit centred. For example, a 1080 viewport and a 600 card give 540 - 300 = 240.
            padding = (int)(viewWidth - width);
        }

        var layoutGroup = scrollView.content.GetComponent<HorizontalLayoutGroup>();
        layoutGroup.padding.left = padding;
        layoutGroup.padding.right = padding;

        IsInitialized = true;
    }

    private void Start()
    {
        // Runs the first scaling pass 0.1 seconds after Start. The zero value passed in is ignored
        // by the method.
        Utils.Invoke(this, ()=> {
            OnScrollChanged(Vector2.zero);
        }, 0.1f);
    }

    public void OnScrollChanged(Vector2 value)
    {
        float minDistance = float.MaxValue;
        int index = 0;
        for (int i = 0; i < scrollView.content.transform.childCount; i++)
        {
            var rt = (RectTransform)scrollView.content.transform.GetChild(i);
            float width = rt.rect.width / 2;
            Vector3 pos = scrollView.viewport.InverseTransformPoint(rt.position) - Vector3.right * width;
            // deltaX is where a centred card's left edge sits in viewport space, measured from the
            // viewport's local origin.
            var deltaX = scrollView.viewport.rect.width / 2 - width;
            
            var maxClamp = deltaX + 100;

            var subClamp = maxClamp / 4;

            float deltaPos = Mathf.Abs(deltaX - pos.x);

            // Offsets under a quarter of maxClamp count as centred. Larger offsets are reduced by
            // subClamp and capped at maxClamp. For example, with deltaX 240, maxClamp is 340 and
            // subClamp is 85; an offset of 255 becomes 170, giving a ratio of 0.5.
            if (deltaPos < subClamp)
            {
                deltaPos = 0;
            }
            else
            {
                deltaPos -= subClamp;
            }

            if (deltaPos > maxClamp)
                deltaPos = maxClamp;

            // If the curve stays between 0 and 1, the scale ranges from 1 down to 0.75.
            float scale = 1 - 0.25f * curve.Evaluate(deltaPos  / maxClamp);
            rt.localScale = Vector3.one * scale;

            if (minDistance > Mathf.Abs(deltaX - pos.x))
            {
                minDistance = Mathf.Abs(deltaX - pos.x);
                index = i;
            }
        }

        // Turns the nearest child's zero-based index into a one-based label clamped to the range 1
        // to the politician count. The denominator counts content children instead.
        index++;
        if (index > gameConfigService.politicosConfig.politicos.Count)
            index = gameConfigService.politicosConfig.politicos.Count;
        if (index < 1)
            index = 1;
        cardNumber.SetText($"{index}/{scrollView.content.transform.childCount}");
    }
}
