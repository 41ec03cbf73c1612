/*
 * Runs the online card-game table screen. PostConstructor receives the services, hands this
 * presenter to gameController, picks background music, calls Init to subscribe four room packet
 * handlers, and builds the HUD. Start lays out the occupied seats from gameController.tableData
 * and, for a fresh game, plays the dealing animation. The gameStart and gameEnd handlers read the
 * shared tableData and gamePlayerData and schedule chains of delayed callbacks through
 * Utils.Invoke that reveal cards, show results, adjust card counts and move cards on screen.
 * CheckForEnoughCards can end the session through ProcessLevelSummary, and OnPresenterDestroy
 * removes the handlers that Init registered.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Karma;
using Karma.Metadata;
using Zenject;

/// <summary>
/// The route name given here is the same view constant that OnRoomJoinAck passes to router.GoTo.
/// </summary>
[Presenter(GameScenePresenter.view, "master", ScreenOrientation.Unknown)]
public class GameScenePresenter : CameraAutoAssigner
{
    public const string view = "gamesceneNew";
    /// <summary>
    /// Sizes every per-seat array below. A seat's position in tableData.availableSeats is used
    /// directly as the index into these arrays, so availableSeats.Count must not exceed this value.
    /// </summary>
    public const int MAX_PLAYERS = 5;

    /// <summary>
    /// Fill colours for the turn timer: yellow while more than half the turn remains, orange from
    /// 0.5 down to 0.2, and red at or below 0.2.
    /// </summary>
    public Color yellow;
    public Color orange;
    public Color red;

    /// <summary>
    /// Each per-seat array is indexed by seat position in tableData.availableSeats. In the TEST
    /// category Start points slot 1 at the slot 4 objects.
    /// </summary>
    public GameObject[] players = new GameObject[MAX_PLAYERS];
    public GameObject[] centerCards = new GameObject[MAX_PLAYERS];
    public GameObject[] deckCards = new GameObject[MAX_PLAYERS];
    /// <summary>
    /// The pile drawn on the table between the decks. DealCards hides it from the top down and
    /// hides index 0 only after the last card is dealt.
    /// </summary>
    public GameObject[] tableCards = new GameObject[MAX_PLAYERS-1];
    public Image[] profileFills = new Image[MAX_PLAYERS];
    public Image[] timers = new Image[MAX_PLAYERS];
    public TextMeshProUGUI[] plyerNames = new TextMeshProUGUI[MAX_PLAYERS];
    public TextMeshProUGUI[] cardsLeft = new TextMeshProUGUI[MAX_PLAYERS];

    public HudPlayOnline hud;
    public AudioSource backgroundMusic;
    public TextMeshProUGUI cardDeckText;
    public GameObject cardDeck;
    public GameObject gameMessages;
    public GameObject gameMessages2;

    /// <summary>
    /// Result badges shown under each seat after a round. OnGameEnd turns on exactly one of win,
    /// lose or tie inside roundResult and hides roundResult again once nextGameTimer has elapsed.
    /// </summary>
    public GameObject[] roundResult = new GameObject[MAX_PLAYERS];
    public GameObject[] roundResultWin = new GameObject[MAX_PLAYERS];
    public GameObject[] roundResultLose = new GameObject[MAX_PLAYERS];
    public GameObject[] roundResultTie = new GameObject[MAX_PLAYERS];

    public OnlineLevelSummaryPopup levelSummaryPopup;

    /// <summary>
    /// Hold the fade coroutine and the pending fade-out started by ShowGameMessage, so that a new
    /// message can cancel both before it starts its own.
    /// </summary>
    private Coroutine fadeInOut;
    private Coroutine delayedFadeOut;
    /// <summary>
    /// Handle of the running StartCurrentUserTimer coroutine, which StopTimer cancels.
    /// </summary>
    private Coroutine timer;
    private IRouter router;
    private MVCPresenter app;
    private DiContainer container;
    private GameSceneController gameController;
    private PopupService popupService;
    private FirebaseSao firebaseSao;
    private StateMachine stateMachine;
    private PlayerService playerService;
    private UserConfiguration userConfiguration;
    private AdManager adManager;
    private PlayerServerSao playerServerSao;
    private SoundManager soundManager;
    private FacebookSao facebookSao;
    /// <summary>
    /// Started when the presenter is constructed and stopped in ProcessLevelSummary, where the
    /// elapsed minutes are logged.
    /// </summary>
    private Stopwatch stopwatch;
    /// <summary>
    /// The HUD instance currently placed under the hudInsert child. UpdateHUD destroys the previous
    /// instance before it builds a new one.
    /// </summary>
    private RectTransform hudRectTransform;
    /// <summary>
    /// Counts consecutive gameEnd packets that arrive while gameController.state is 2. The count is
    /// logged and reset when a packet arrives in any other state.
    /// </summary>
    private int tieBreakerRounds;

    /// <summary>
    /// Dependency injection calls this. gameController receives this presenter before popupService
    /// is initialised with the controller. Init and UpdateHUD run last, after every field they read
    /// has been assigned.
    /// </summary>
    [Inject]
    public void PostConstructor(IRouter router, ICApp _app, DiContainer container,
        PlayerServerSao _playerServerSao, GameSceneController gameController,
        FirebaseSao firebaseSao, FacebookSao facebookSao,
        StateMachine _stateMachine, PlayerService playerService,
        PopupService pService, UserConfiguration _userConfiguration, AdManager _adManager, SoundManager _soundManager)
    {
        this.router = router;
        // The injected ICApp must be an MVCPresenter, otherwise this cast throws
        // InvalidCastException.
        this.app = (MVCPresenter)_app;
        this.container = container;
        this.gameController = gameController;
        this.firebaseSao = firebaseSao;
        this.stateMachine = _stateMachine;
        this.playerService = playerService;
        this.userConfiguration = _userConfiguration;
        this.adManager = _adManager;
        this.playerServerSao = _playerServerSao;
        this.soundManager = _soundManager;
        this.facebookSao = facebookSao;

        this.gameController.PostConstructor(this);

        this.popupService = pService;
        this.popupService.InitUICanvas(this.gameController);

        // Only the value 1 enables music. Any other value mutes the source by setting its volume
        // to zero and leaves its clip unchanged.
        if (userConfiguration.musicEnabled == 1)
        {
            backgroundMusic.volume = 0.5f;

            // The integer overload of Random.Range excludes its upper bound, so random is 0 or 1
            // and the two tracks are equally likely.
            int random = UnityEngine.Random.Range(0, 2);
            if (random == 0)
            {
                // Resources.Load returns null when no asset exists at the path, and the as cast
                // then leaves the clip null.
                backgroundMusic.clip = Resources.Load("Sounds/background_2") as AudioClip;
            }
            else
            {
                backgroundMusic.clip = Resources.Load("Sounds/background") as AudioClip;
            }
        }
        else
        {
            backgroundMusic.volume = 0;
        }

        stopwatch = Stopwatch.StartNew();

        Init();

        UpdateHUD();

        // The counter is only raised for pvp games. Start and OnGameStart both log it.
        if (gameController.pvpGame)
        {
            userConfiguration.onlineGamesPlayed += 1;
        }
    }

    void UpdateHUD()
    {
        // The presenter must have a direct child named hudInsert, because Find returns null when
        // there is none and the .transform access that follows would then fail.
        Transform hudTransform = transform.Find("hudInsert").transform;

        // On the first call there is nothing to remove. On later calls the old HUD is detached
        // first, because Destroy only takes effect at the end of the frame and the old HUD would
        // otherwise stay in the hierarchy next to the new one.
        if (hudRectTransform != null)
        {
            this.hudRectTransform.SetParent(null);
            Destroy(hudRectTransform.gameObject);
        }

        HudPlayNow hudPlayNow = container.Resolve<HudPlayNow>();
        // The HUD is given the room's prize amount before it is placed.
        hudPlayNow.Init(gameController.roomInfo.prizeAmount);
        hudPlayNow.InitBase();
        hudRectTransform = hudPlayNow.GetComponent<RectTransform>();
        // After reparenting, the scale, position and offsets are reset. Zero offsetMin and
        // offsetMax make the rect's edges match its anchors inside hudInsert.
        hudRectTransform.SetParent(hudTransform);
        hudRectTransform.localScale = Vector3.one;
        hudRectTransform.localPosition = new Vector3(hudRectTransform.localPosition.x, hudRectTransform.localPosition.y - 2 * hudRectTransform.rect.height, hudRectTransform.localPosition.z);
        hudRectTransform.localPosition = Vector3.zero;
        hudRectTransform.offsetMin = new Vector2(0, 0);
        hudRectTransform.offsetMax = new Vector2(0, 0);
    }

    /// <summary>
    /// Called with the index of a stat button. The stat is sent only while no stat has been chosen
    /// for the round (statIndex is -1) and the local player holds the turn; every other tap is
    /// ignored.
    /// </summary>
    public void OnSelectStat(int index)
    {
        string pid = gameController.tableData.currentUserId;
        if (gameController.tableData.statIndex == -1 && pid == playerService.GetPlayer().Pid)
        {
            // Logs the local player's current card id together with the chosen stat index.
            firebaseSao.LogStat("btn", "gamescene", "stat_selected", gameController.card.id.ToString(), index.ToString());
            gameController.SendStatUpdate(index);
        }
    }

    /// <summary>
    /// Calls base.Start explicitly because the Start override below does not call it. It also
    /// registers four packet handlers, which OnPresenterDestroy unsubscribes by the same names.
    /// </summary>
    void Init()
    {
        base.Start();

        app.RegisterOn(app, "roomJoinAck", OnRoomJoinAck);
        app.RegisterOn(app, "gameStart", OnGameStart);
        app.RegisterOn(app, "gameEnd", OnGameEnd);
        app.RegisterOn(app, "chatUpdated", OnChatUpdate);
    }

    /// <summary>
    /// Resets the table to match the current tableData. It is also the place where a rejoined or
    /// freshly started game is laid out.
    /// </summary>
    protected override void Start()
    {
        stateMachine.SetCurrentState(GameState.GAME);

        gameMessages.SetActive(false);
        gameMessages2.SetActive(false);

        // includeInactive is true, so hidden leftover cards are destroyed as well.
        GameCard[] gameCards = cardDeck.GetComponentsInChildren<GameCard>(true);
        foreach (GameCard gameCard in gameCards)
        {
            Destroy(gameCard.gameObject);
        }

        // Every seat is hidden here and its timer is cleared. Only the seats that have a player
        // are shown again below.
        for (int i=0; i<MAX_PLAYERS; i++)
        {
            players[i].SetActive(false);
            timers[i].fillAmount = 0;
            gameCards = centerCards[i].GetComponentsInChildren<GameCard>(true);
            foreach (GameCard gameCard in gameCards)
            {
                Destroy(gameCard.gameObject);
            }
        }

        // In the TEST category, slot 1 reuses the slot 4 objects and the second message panel. A
        // player at seat index 1 is therefore drawn in the slot 4 position, while the original
        // slot 1 objects stay hidden from the loop above.
        if(gameController.GetGameCategory() == Constants.GAME_CATEGORY.TEST)
        {
            gameMessages = gameMessages2;

            players[1] = players[4];
            centerCards[1] = centerCards[4];
            deckCards[1] = deckCards[4];
            profileFills[1] = profileFills[4];
            plyerNames[1] = plyerNames[4];
            cardsLeft[1] = cardsLeft[4];
            timers[1] = timers[4];

            roundResult[1] = roundResult[4];
            roundResultWin[1] = roundResultWin[4];
            roundResultLose[1] = roundResultLose[4];
            roundResultTie[1] = roundResultTie[4];
        }

        // Empty strings in availableSeats mark empty seats. Every non-empty pid is looked up in
        // gamePlayerData to fill in the name, card count and picture.
        for (int j=0; j<gameController.tableData.availableSeats.Count; j++)
        {
            if (!string.IsNullOrEmpty(gameController.tableData.availableSeats[j]))
            {
                string pid = gameController.tableData.availableSeats[j];
                GamePlayerData playerData = gameController.gamePlayerData[pid];

                players[j].SetActive(true);
                plyerNames[j].SetText(playerData.FirstName.ToUpper());
                cardsLeft[j].SetText(playerData.CardCount.ToString());
                Utils.UpdateProfilePicture(facebookSao, profileFills[j], playerData.FbId, playerData.Avatar);
            }
        }

        // If new game
        if(gameController.tableData.noOfRoundsPlayed == 0 && gameController.state == 1)
        {
            // Dealing starts at the seat of the player whose turn it is. For example, with 3 seats
            // and the turn at seat 2, card 0 goes to seat 2, card 1 to seat 0 and card 2 to seat
            // 1. When there is no current user, dealing starts at seat 0.
            int offset = 0;
            string turnPid = gameController.tableData.currentUserId;
            if(!string.IsNullOrEmpty(turnPid))
            {
                offset = gameController.gamePlayerData[turnPid].SeatIndex;
            }
            // The total to deal is the local player's card count multiplied by the number of seat
            // entries, which includes any empty ones. For example, 10 cards and 3 seats give 30
            // dealing steps.
            long cards = gameController.gamePlayerData[playerService.GetPlayer().Pid].CardCount;

            StartCoroutine(DealCards(cards * gameController.tableData.availableSeats.Count, offset));
        }

        firebaseSao.LogStat("gamescene", "room_join_ack",
            gameController.GetGameCategory().ToString(), userConfiguration.onlineGamesPlayed.ToString(),
            gameController.tableData.noOfRoundsPlayed.ToString());

        // The return value is ignored here. If the local player has already lost, or only one
        // player is left, the session summary opens straight away.
        CheckForEnoughCards();
    }

    // INCOMING PACKETS
    void OnChatUpdate(object obj)
    {
        ChatUpdatePacket packet = (ChatUpdatePacket)obj;
        firebaseSao.LogStat("gamescene", "chat_received", packet.Pid, packet.ChatIndex.ToString());

        soundManager.StopSound(SOUND_TYPES.CHAT_WAH_WAH);
        soundManager.StopSound(SOUND_TYPES.CHAT_TUMSE_NA);
        soundManager.StopSound(SOUND_TYPES.CHAT_SORRY_SORRY);
        soundManager.StopSound(SOUND_TYPES.CHAT_HIPOCRICY);
        soundManager.StopSound(SOUND_TYPES.CHAT_HUM_KAREIN);

        // ChatIndex values 0 to 3 each play one clip. Any other value leaves the chat silent after
        // the stops above.
        switch(packet.ChatIndex)
        {
            case 0:
                soundManager.PlaySound(SOUND_TYPES.CHAT_WAH_WAH);
                break;
            case 1:
                soundManager.PlaySound(SOUND_TYPES.CHAT_HUM_KAREIN);
                break;
            case 2:
                soundManager.PlaySound(SOUND_TYPES.CHAT_HIPOCRICY);
                break;
            case 3:
                soundManager.PlaySound(SOUND_TYPES.CHAT_SORRY_SORRY);
                break;
        }

        // Shakes the sender's seat panel for one second. Each seat panel needs a CameraShake
        // component somewhere in its children.
        for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
        {
            string pid = gameController.tableData.availableSeats[i];
            if (!string.IsNullOrEmpty(pid))
            {
                if(pid == packet.Pid)
                {
                    players[i].GetComponentInChildren<CameraShake>().shakeAmount = 7.5f;
                    players[i].GetComponentInChildren<CameraShake>().shakeDuration = 1;
                }
            }
        }
    }

    /// <summary>
    /// The server acknowledged joining the room, so the router reloads this same view.
    /// </summary>
    void OnRoomJoinAck(object obj)
    {
        router.GoTo(view);
    }

    /// <summary>
    /// Starts a round. If the session is already over it returns before changing anything on
    /// screen. Otherwise it announces the turn, puts a card in the centre of each active seat,
    /// opens the local player's card and starts the turn timer.
    /// </summary>
    void OnGameStart(object obj)
    {
        if (!CheckForEnoughCards())
        {
            return;
        }

        firebaseSao.LogStat("gamescene", "game_start", gameController.GetGameCategory().ToString(),
            userConfiguration.onlineGamesPlayed.ToString(), gameController.tableData.noOfRoundsPlayed.ToString());

        soundManager.PlaySound(SOUND_TYPES.ROUND_START);
        string turnPid = gameController.tableData.currentUserId;
        if (turnPid == playerService.GetPlayer().Pid)
        {
            ShowGameMessage("YOUR TURN");
        }
        else
        {
            // Other players' turns are announced by their upper-cased first name, which is looked
            // up through the turn pid.
            string name = gameController.gamePlayerData[turnPid].FirstName.ToUpper();
            ShowGameMessage(name + "'S TURN");
        }

        for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
        {
            string pid = gameController.tableData.availableSeats[i];

            if (!string.IsNullOrEmpty(pid))
            {
                if (gameController.tableData.activeUsers.ContainsKey(pid))
                {
                    GameCard gameCard = container.Resolve<GameCard>();
                    gameCard.ResetTransformUnder(centerCards[i].transform);

                    // Picks the position of the last active deck child in transform order, so the
                    // new centre card appears on top of that seat's visible stack. It stays at
                    // zero when the deck shows no cards.
                    Vector3 position = Vector3.zero;
                    foreach (Transform card in deckCards[i].transform)
                    {
                        if (card.gameObject.activeSelf)
                        {
                            position = card.localPosition;
                        }
                    }
                    gameCard.transform.localPosition = position;

                    if (pid == playerService.GetPlayer().Pid)
                    {
                        // The second argument is true only when it is the local player's turn. In
                        // that case the card starts pulsing after 2.3 seconds to prompt a stat
                        // choice.
                        gameCard.Init(gameController.card.id, pid == turnPid);
                        gameCard.FlipOpen();
                        if(pid == turnPid)
                            Utils.Invoke(this, gameCard.ButtonPulse, 2.3f);
                    }
                }
            }
        }

        // Redraws every seat's deck stack and the table pile from the current card counts.
        SetGameSceneCards();

        // The coroutine handle is kept so that StopTimer can cancel it when the round ends.
        timer = StartCoroutine(StartCurrentUserTimer());
    }

    /// <summary>
    /// Resolves a round. The winners in gameEndPacket, together with tableData, decide which cards
    /// are revealed, which badges appear and whether cards go to a winner or back toward the deck.
    /// State 2 is the tie-breaker state, as the message at the end shows.
    /// </summary>
    void OnGameEnd(object obj)
    {
        GameEndPacket gameEndPacket = (GameEndPacket)obj;
        string turnPid = gameController.tableData.currentUserId;

        if (gameController.state == 2)
        {
            tieBreakerRounds++;
        }
        else
        {
            firebaseSao.LogStat("gamescene", "game_end_tiebreaker", tieBreakerRounds.ToString(), gameController.tableData.activeUsers.Count.ToString());
            tieBreakerRounds = 0;
        }

        firebaseSao.LogStat("gamescene", "game_end_stat", turnPid, gameController.tableData.statIndex.ToString(), gameEndPacket.WonCabinetMinister.ToString());

        // For logging, each winner's card id is taken from the first TableCard whose userId
        // matches. It stays 0 when no card matches.
        for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
        {
            string pid = gameController.tableData.availableSeats[i];
            if (!string.IsNullOrEmpty(pid))
            {
                if (gameController.tableData.activeUsers.ContainsKey(pid))
                {
                    int cardId = 0;
                    foreach(TableCard card in gameController.tableData.cards)
                    {
                        if(card.userId == pid)
                        {
                            cardId = card.card.id;
                            break;
                        }
                    }

                    GameCard[] gameCards = centerCards[i].GetComponentsInChildren<GameCard>(true);
                    if (gameEndPacket.WinnerIds.Contains(pid))
                    {
                        firebaseSao.LogStat("gamescene", "game_end", gameEndPacket.WinnerIds.Count.ToString(), pid, cardId.ToString());
                    }
                }
            }
        }

        // The turn timer stops before the chosen stat is announced.
        StopTimer();

        string name;
        string statName = string.Empty;
        // Stat indexes 0 to 3 map to display labels. Any other value leaves the label empty.
        switch(gameController.tableData.statIndex)
        {
            case 0:
                statName = "ATTENDANCE";
                break;
            case 1:
                statName = "YEARS SERVED";
                break;
            case 2:
                statName = "NET WORTH";
                break;
            case 3:
                statName = "DEBATES";
                break;
        }
        if (turnPid == playerService.GetPlayer().Pid)
        {
            // <#71CCD6> is a TextMeshPro rich-text colour tag; </color> closes it.
            ShowGameMessage("YOU CHOSE <#71CCD6>'" + statName + "'</color>");
        }
        else
        {
            name = gameController.gamePlayerData[turnPid].FirstName.ToUpper();
            ShowGameMessage(name + " CHOOSES <#71CCD6>'" + statName + "'</color>");
        }


        // Timeline when there are winners: at 0 s the turn player's card is revealed, at 1 s the
        // other cards, at 2.5 s the results, at nextGameTimer/1000 - 3 s the cards are collected,
        // and at nextGameTimer/1000 s the badges are cleared. For example, 8000 ms gives
        // collection at 5 s and the next-round message at 8 s. Below 5500 ms, the collection step
        // is scheduled before the 2.5 s result step.
        if (gameEndPacket.WinnerIds.Count > 0)
        {
            for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
            {
                string pid = gameController.tableData.availableSeats[i];
                if (!string.IsNullOrEmpty(pid))
                {
                    if (gameController.tableData.activeUsers.ContainsKey(pid))
                    {
                        int cardId = 0;
                        foreach (TableCard card in gameController.tableData.cards)
                        {
                            if (card.userId == pid)
                            {
                                cardId = card.card.id;
                                break;
                            }
                        }

                        GameCard[] gameCards = centerCards[i].GetComponentsInChildren<GameCard>(true);
                        // The last GameCard under a centre is the current round's card. Earlier
                        // entries can be cards that were hidden after a tie.
                        if (pid == turnPid)
                        {
                            // The local player's card was already opened in OnGameStart, so only
                            // remote cards are initialised with the server's card id and flipped
                            // open.
                            if (pid != playerService.GetPlayer().Pid)
                            {
                                gameCards[gameCards.Length - 1].Init(cardId);
                                gameCards[gameCards.Length - 1].FlipOpen();
                            }
                            gameCards[gameCards.Length - 1].Selected(gameController.tableData.statIndex);
                        }
                    }
                }
            }

            // After one second the remaining active cards are revealed and highlighted on the
            // chosen stat.
            Utils.Invoke(this, () =>
            {
                for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
                {
                    string pid = gameController.tableData.availableSeats[i];
                    if (!string.IsNullOrEmpty(pid))
                    {
                        if (gameController.tableData.activeUsers.ContainsKey(pid))
                        {
                            int cardId = 0;
                            foreach (TableCard card in gameController.tableData.cards)
                            {
                                if (card.userId == pid)
                                {
                                    cardId = card.card.id;
                                    break;
                                }
                            }

                            GameCard[] gameCards = centerCards[i].GetComponentsInChildren<GameCard>(true);
                            if (pid != turnPid)
                            {
                                if (pid != playerService.GetPlayer().Pid)
                                {
                                    gameCards[gameCards.Length - 1].Init(cardId);
                                    gameCards[gameCards.Length - 1].FlipOpen();
                                }
                                gameCards[gameCards.Length - 1].Selected(gameController.tableData.statIndex);
                            }
                        }
                    }
                }
            }, 1);


            // At 2.5 seconds the result is announced and each active seat gets its badge and card
            // highlight.
            Utils.Invoke(this, () =>
            {
                if (gameEndPacket.WinnerIds.Count == 1)
                {
                    if (gameEndPacket.WinnerIds[0] == playerService.GetPlayer().Pid)
                    {
                        if (gameEndPacket.WonCabinetMinister)
                        {
                            ShowGameMessage("YOU WON WITH A CABINET MINISTER!");
                        }
                        else
                        {
                            ShowGameMessage("YOU WON!");
                        }
                    }
                    else
                    {
                        name = gameController.gamePlayerData[gameEndPacket.WinnerIds[0]].FirstName.ToUpper();

                        if (gameEndPacket.WonCabinetMinister)
                        {
                            ShowGameMessage(name + " WINS WITH A CABINET MINISTER!");
                        }
                        else
                        {
                            ShowGameMessage(name + " WINS!");
                        }                        
                    }
                }
                else
                {
                    // Builds a list such as "A, B AND C" for three tied winners. Each pass shows
                    // the partial list and replaces the previous message, so the final pass leaves
                    // the complete one.
                    string message;
                    message = gameController.gamePlayerData[gameEndPacket.WinnerIds[0]].FirstName.ToUpper();
                    for (int i = 1; i < gameEndPacket.WinnerIds.Count; i++)
                    {
                        if(i == gameEndPacket.WinnerIds.Count - 1)
                        {
                            message = message + " AND " + gameController.gamePlayerData[gameEndPacket.WinnerIds[i]].FirstName.ToUpper();
                        }
                        else
                        {
                            message = message + ", " + gameController.gamePlayerData[gameEndPacket.WinnerIds[i]].FirstName.ToUpper();
                        }
                        ShowGameMessage(message + " ARE TIED!");
                    }
                }

                for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
                {
                    string pid = gameController.tableData.availableSeats[i];
                    if (!string.IsNullOrEmpty(pid))
                    {
                        if (gameController.tableData.activeUsers.ContainsKey(pid))
                        {
                            int cardId = 0;
                            foreach (TableCard card in gameController.tableData.cards)
                            {
                                if (card.userId == pid)
                                {
                                    cardId = card.card.id;
                                    break;
                                }
                            }

                            GameCard[] gameCards = centerCards[i].GetComponentsInChildren<GameCard>(true);
                            if (gameEndPacket.WinnerIds.Contains(pid))
                            {
                                if(pid == playerService.GetPlayer().Pid)
                                    soundManager.PlaySound(SOUND_TYPES.ROUND_WON);
                                
                                // A single winner gets the win badge and the Win highlight. When
                                // several players share the win, each of them gets the tie badge
                                // instead.
                                if (gameEndPacket.WinnerIds.Count == 1) {
                                    roundResult[i].SetActive(true);
                                    roundResultWin[i].SetActive(true);
                                    roundResultLose[i].SetActive(false);
                                    roundResultTie[i].SetActive(false);
                                    gameCards[gameCards.Length - 1].Win(gameController.tableData.statIndex);
                                } else
                                {
                                    roundResult[i].SetActive(true);
                                    roundResultWin[i].SetActive(false);
                                    roundResultLose[i].SetActive(false);
                                    roundResultTie[i].SetActive(true);
                                    gameCards[gameCards.Length - 1].Tie(gameController.tableData.statIndex);
                                }
                            }
                            else
                            {
                                if (pid == playerService.GetPlayer().Pid)
                                    soundManager.PlaySound(SOUND_TYPES.ROUND_LOST);
                                
                                roundResult[i].SetActive(true);
                                roundResultWin[i].SetActive(false);
                                roundResultLose[i].SetActive(true);
                                roundResultTie[i].SetActive(false);
                                gameCards[gameCards.Length - 1].Loose(gameController.tableData.statIndex);
                            }
                        }
                    }

                }
            }, 2.5f);

            // Collects the round's cards. In state 1 the winner takes the pile. In any other state
            // the round is treated as a tie: each card is removed from its owner's count and sent
            // toward the deck.
            Utils.Invoke(this, () =>
            {
                if (gameController.state == 1)
                {
                    // The pile is the controller's tie cards plus every GameCard under each
                    // occupied seat, including cards hidden after earlier ties.
                    int cardsInPile = 0;
                    cardsInPile += gameController.GetCardsInTie();
                    for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
                    {
                        string pid = gameController.tableData.availableSeats[i];
                        GameCard[] gameCards = centerCards[i].GetComponentsInChildren<GameCard>(true);
                        if (!string.IsNullOrEmpty(pid))
                        {
                            cardsInPile += gameCards.Length;
                        }
                    }

                    int startCount = 0;
                    int indexWon = -1;
                    for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
                    {
                        string pid = gameController.tableData.availableSeats[i];
                        GameCard[] gameCards = centerCards[i].GetComponentsInChildren<GameCard>(true);

                        if (!string.IsNullOrEmpty(pid))
                        {
                            if (gameEndPacket.WinnerIds.Contains(pid))
                            {
                                indexWon = i;
                                startCount = (int)gameController.gamePlayerData[pid].CardCount;
                                // The winner gains the pile minus one, because their own card was
                                // never taken off their count, while each active loser drops by
                                // one. For example, with 3 active players and no tie cards the
                                // pile is 3: the winner gains 2 and each loser loses 1, so the
                                // total stays the same. startCount keeps the winner's count before
                                // this change so it can be animated.
                                gameController.gamePlayerData[pid].CardCount += (cardsInPile - 1);
                            }
                            else if(gameController.tableData.activeUsers.ContainsKey(pid))
                            {
                                gameController.gamePlayerData[pid].CardCount -= 1;
                            }

                            if (gameController.tableData.activeUsers.ContainsKey(pid))
                            {
                                gameCards[gameCards.Length - 1].FlipClose();
                            }
                        }
                    }

                    // 0.75 seconds after the cards flip closed, all centre cards are destroyed and
                    // the won cards fly to the winner.
                    Utils.Invoke(this, () =>
                    {
                        for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
                        {
                            string pid = gameController.tableData.availableSeats[i];
                            GameCard[] gameCards = centerCards[i].GetComponentsInChildren<GameCard>(true);

                            foreach (GameCard gameCard in gameCards)
                            {
                                Destroy(gameCard.gameObject);
                            }
                        }

                        StartCoroutine(SendWonCardsToPlayer(gameEndPacket));

                        // Passing the packet without setWinnerCards skips the winners' deck
                        // stacks, so those stacks only grow once the won cards arrive.
                        SetGameSceneCards(true, gameEndPacket);

                        Utils.Invoke(this, () =>
                        {
                            // Half a second later the winners' stacks are redrawn too, every table
                            // card is hidden, and the winner's count ticks up from startCount.
                            SetGameSceneCards(true, gameEndPacket, true);

                            SetCardCounts(startCount, gameEndPacket);

                        }, 0.5f);
                    }, 0.75f);
                }
                else
                {
                    for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
                    {
                        string pid = gameController.tableData.availableSeats[i];

                        if (!string.IsNullOrEmpty(pid))
                        {
                            if (gameController.tableData.activeUsers.ContainsKey(pid))
                            {
                                GameCard[] gameCards = centerCards[i].GetComponentsInChildren<GameCard>(true);
                                // In a tie each active card is closed and its owner's count drops
                                // by one, because the card stays in the middle for the tie
                                // breaker.
                                gameCards[gameCards.Length - 1].FlipClose();
                                gameController.gamePlayerData[pid].CardCount -= 1;
                            }
                        }
                    }

                    Utils.Invoke(this, () =>
                    {
                        for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
                        {
                            string pid = gameController.tableData.availableSeats[i];
                            if (!string.IsNullOrEmpty(pid))
                            {
                                if (gameController.tableData.activeUsers.ContainsKey(pid))
                                {
                                    GameCard[] gameCards = centerCards[i].GetComponentsInChildren<GameCard>(true);
                                    // These cards are hidden but not destroyed.
                                    // GetComponentsInChildren(true) still finds them, so they are
                                    // counted in the pile of a later winning round.
                                    gameCards[gameCards.Length - 1].gameObject.SetActive(false);
                                }
                            }
                        }

                        // Animates one card from each active seat's centre back toward the deck.
                        StartCoroutine(SendTiedCardsToDeck());

                        // false leaves the table pile untouched and redraws only the deck stacks.
                        // The full redraw and the count refresh follow half a second later.
                        SetGameSceneCards(false);

                        Utils.Invoke(this, () =>
                        {
                            SetGameSceneCards();

                            SetCardCounts();

                        }, 0.5f);
                    }, 0.75f);
                }
            }, gameController.roomInfo.nextGameTimer / 1000.0f - 3.0f);

            // Clears the badges and announces the next round or the tie breaker, then checks
            // whether the session has ended.
            Utils.Invoke(this, () =>
            {
                for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
                {
                    roundResult[i].SetActive(false);
                }

                if (gameController.state == 1)
                {
                    ShowGameMessage("STARTING NEW ROUND");
                }
                else if (gameController.state == 2)
                {
                    ShowGameMessage("TIE BREAKER");
                }
                CheckForEnoughCards();
            }, gameController.roomInfo.nextGameTimer / 1000.0f);

        }
        else
        {
            // With no winners, the current card is removed from each active seat and the counts
            // are refreshed without animation.
            for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
            {
                string pid = gameController.tableData.availableSeats[i];
                if (!string.IsNullOrEmpty(pid))
                {
                    if (gameController.tableData.activeUsers.ContainsKey(pid))
                    {
                        GameCard[] gameCards = centerCards[i].GetComponentsInChildren<GameCard>(true);
                        Destroy(gameCards[gameCards.Length-1].gameObject);
                        cardsLeft[i].SetText(gameController.gamePlayerData[pid].CardCount.ToString());
                    }
                }
            }

            CheckForEnoughCards();
        }
    }


    /// <summary>
    /// Ends the session: it logs the elapsed time, closes the game with the server, grants the
    /// reward and shows the summary popup.
    /// </summary>
    void ProcessLevelSummary()
    {
        stopwatch.Stop();
        firebaseSao.LogStat("debug", "gamescene", "time_taken", gameController.GetGameCategory().ToString(), stopwatch.Elapsed.TotalMinutes.ToString(), gameController.roomId);

        gameController.SendClose();

        long coins = 0;
        long trophies = 0;
        int rank = 1;
        // Rank is counted back from the end of the seat list using the player's position in
        // loosers. For example, with 4 seats, index 0 gives rank 4 and index 2 gives rank 2. A
        // player who is not in the list is ranked 1.
        int loserIndex = gameController.tableData.loosers.IndexOf(playerService.GetPlayer().Pid);
        if (loserIndex != -1)
        {
            rank = gameController.tableData.availableSeats.Count - loserIndex;
        }

        // Only rank 1 earns the prize coins and trophyWins. Every other rank gets 0 coins and
        // loses trophyLose trophies.
        if (rank == 1)
        {
            coins = gameController.roomInfo.prizeAmount;
            trophies = gameController.roomInfo.trophyWins;
        }
        else
        {
            coins = 0;
            trophies = -gameController.roomInfo.trophyLose;
        }

        // The same amounts are applied to the local player object and sent to the server.
        playerService.GetPlayer().IncrementCoins(coins);
        playerServerSao.GrantCoins(coins);

        playerService.GetPlayer().IncrementTrophies(trophies);
        playerServerSao.GrantTrophies(trophies);

        levelSummaryPopup.Init(trophies, coins);
        levelSummaryPopup.gameObject.SetActive(true);

        PlayOnlineCompleteParams packet = new PlayOnlineCompleteParams()
        {
            Pid = userConfiguration.playerId,
            AccessToken = userConfiguration.accessToken,
            PlayerName = userConfiguration.playerName,
            AvatarName = userConfiguration.selectedAvatar,
            Trophies = playerService.GetPlayer().GetPlayerTrophies()
        };

        // The server response string is not inspected; the callback only returns 0.
        playerServerSao.PlayOnlineComplete(packet, (playOnlineCompleteString) =>
        {
            return 0;
        });
    }

    /// <summary>
    /// Escape, which Unity also reports for the Android back button, closes the game and returns to
    /// the main menu without showing the level summary.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            firebaseSao.LogStat("btn", "gamescene", "back_pressed");
            gameController.SendClose();
            router.GoTo("mainMenu");
        }
    }

    /// <summary>
    /// The session ends when the local player is in loosers, or when every seat but one is. For
    /// example, with 4 seats, 3 loosers end it. It returns false in that case, so OnGameStart
    /// stops.
    /// </summary>
    bool CheckForEnoughCards()
    {
        if (gameController.tableData.loosers.Contains(playerService.GetPlayer().Pid) || gameController.tableData.loosers.Count == gameController.tableData.availableSeats.Count - 1)
        {
            ProcessLevelSummary();
            return false;
        }
        return true;
    }

    /// <summary>
    /// With the default arguments every seat's label is set directly. When exactly one winner is
    /// given, that seat's Animator restarts its current state from time 0 and the label counts up
    /// from startCount to the new total over 0.5 seconds.
    /// </summary>
    void SetCardCounts(int startCount = 0, GameEndPacket gameEndPacket = null)
    {
        for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
        {
            string pid = gameController.tableData.availableSeats[i];
            if (!string.IsNullOrEmpty(pid))
            {
                if (gameEndPacket != null && gameEndPacket.WinnerIds.Count == 1 && gameEndPacket.WinnerIds.Contains(pid))
                {
                    cardsLeft[i].transform.parent.GetComponent<Animator>().Play(cardsLeft[i].transform.parent.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).shortNameHash, -1, 0.0f);
                    StartCoroutine(Utils.CountTicks(startCount, (int)gameController.gamePlayerData[pid].CardCount, cardsLeft[i], 0.5f));
                }
                else
                {
                    cardsLeft[i].SetText(gameController.gamePlayerData[pid].CardCount.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Scales each seat's visible deck stack to its card count. The full share per player is
    /// reconstructed as the table cards plus all players' counts, divided by the number of seat
    /// entries. That total must be at least the number of seat entries, because integer division by
    /// zero throws.
    /// </summary>
    void SetGameSceneCards(bool setTableCards = true, GameEndPacket gameEndPacket = null, bool setWinnerCards = false)
    {
        int totalCards = gameController.tableData.cards.Count;
        for (int i = 0; i <gameController.tableData.availableSeats.Count; i++)
        {
            if(!string.IsNullOrEmpty(gameController.tableData.availableSeats[i]))
            {
                string pid = gameController.tableData.availableSeats[i];
                GamePlayerData playerData = gameController.gamePlayerData[pid];
                totalCards += (int) playerData.CardCount;
            }
        }
        int initialCardsPerPlayer = totalCards / gameController.tableData.availableSeats.Count;
        // For example, 30 cards and 3 seats give 10 per player. With 5 deck children the visible
        // maximum is 5, so a player holding 4 cards gets index 4*5/10 = 2 and children 0 to 2 are
        // shown.
        int currMaxCardsVisible = Mathf.Min(initialCardsPerPlayer, deckCards[0].transform.childCount);

        for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
        {
            string pid = gameController.tableData.availableSeats[i];
            if(!string.IsNullOrEmpty(pid))
            {
                // Winners are skipped until setWinnerCards is true, so their stack waits for the
                // won-card animation.
                if (gameEndPacket != null && gameEndPacket.WinnerIds.Contains(pid) && !setWinnerCards)
                {
                    continue;
                }

                GamePlayerData playerData = gameController.gamePlayerData[pid];
                int deckCardIndex = (int) playerData.CardCount * currMaxCardsVisible / initialCardsPerPlayer;
                deckCardIndex = Mathf.Min(deckCards[0].transform.childCount - 1, deckCardIndex);


                // This is for setting it to 0
                deckCardIndex = playerData.CardCount <= 0 ? -1 : deckCardIndex;

                for (int j = 0; j < deckCards[i].transform.childCount; j++)
                {
                    deckCards[i].transform.GetChild(j).gameObject.SetActive(j <= deckCardIndex);
                }
            }
        }

        if(setTableCards)
        {
            // When a packet is given, the current round's cards are still in tableData.cards:
            // there is one per active seat, and these are subtracted.
            int winnerAddition = 0;
            if(gameEndPacket != null)
            {
                for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
                {
                    string pid = gameController.tableData.availableSeats[i];
                    if (!string.IsNullOrEmpty(pid))
                    {
                        if (gameController.tableData.activeUsers.ContainsKey(pid))
                        {
                            winnerAddition++;
                        }
                    }
                }
            }


            int tableCardLeft = gameController.tableData.cards.Count - winnerAddition;
            // For example, 12 cards left with a share of 10 gives index 1. Any non-empty pile
            // shows at least indexes 0 and 1, and an empty pile gives -1, which hides every table
            // card. setWinnerCards hides them all as well.
            int tableCardIndex = tableCardLeft / initialCardsPerPlayer;
            tableCardIndex = Mathf.Max(1, tableCardIndex);
            tableCardIndex = Mathf.Min(tableCards.Length - 1, tableCardIndex);
            
            // This is for setting it to 0
            tableCardIndex = tableCardLeft <= 0 ? -1 : tableCardIndex;

            for (int j = 0; j < tableCards.Length; j++)
            {
                tableCards[j].SetActive(j <= tableCardIndex && !setWinnerCards);
            }
        }
    }

    /// <summary>
    /// Deals one card every 0.077 seconds, rotating seats from offset. The table pile empties from
    /// the top while each seat's stack grows. For example, with 30 cards, 5 deck children and 4
    /// table cards: i=0 shows deck child 0 and hides table card 3, i=15 shows deck child 2 and
    /// hides table card 1, and i=29 shows deck child 4. Table card 0 is only hidden on the last
    /// card.
    /// </summary>
    IEnumerator DealCards(long numberOfCardsToBeDealt, int offset)
    {
        for (int j = 0; j < tableCards.Length; j++)
        {
            tableCards[j].SetActive(true);
        }

        int noOfPlayers = gameController.tableData.availableSeats.Count;
        int cardsPerPlayer = (int) numberOfCardsToBeDealt / gameController.tableData.availableSeats.Count;
        int maxCardsVisible = Mathf.Min(cardsPerPlayer, deckCards[0].transform.childCount);
        for (int i=0; i<numberOfCardsToBeDealt; i++)
        {
            int seatIn = (i + offset) % noOfPlayers;

            // The deck index is scaled across the whole deal, not per seat, so every seat's stack
            // grows at the same pace.
            int deckCardIndex = i * maxCardsVisible / (int)numberOfCardsToBeDealt;
            deckCardIndex = Mathf.Min(deckCards[0].transform.childCount - 1, deckCardIndex);

            int tableCardIndex = i * tableCards.Length / (int)numberOfCardsToBeDealt;
            tableCardIndex = Mathf.Min(tableCards.Length - 1, tableCardIndex);
            tableCardIndex = (tableCards.Length - 1) - tableCardIndex;
            // Index 0 is never chosen here, which keeps the base of the pile visible until the
            // final card.
            tableCardIndex = Mathf.Max(1, tableCardIndex);

            deckCards[seatIn].transform.GetChild(deckCardIndex).gameObject.SetActive(true);
            tableCards[tableCardIndex].SetActive(false);

            AnimateCard(seatIn, true, tableCardIndex);

            if (i == numberOfCardsToBeDealt-1)
            {
                tableCards[0].SetActive(false);
            }
            yield return new WaitForSeconds(0.077f);
        }
    }

    /// <summary>
    /// Sends each active seat's tied card from its centre back toward the deck, one card every
    /// 0.077 seconds.
    /// </summary>
    IEnumerator SendTiedCardsToDeck()
    {
        for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
        {
            string pid = gameController.tableData.availableSeats[i];
            if(!string.IsNullOrEmpty(pid))
            {
                if (gameController.tableData.activeUsers.ContainsKey(pid))
                {
                    int tableCardIndex = 0;
                    for (int j = 0; j < tableCards.Length; j++)
                    {
                        if (tableCards[j].activeSelf)
                        {
                            tableCardIndex = j;
                        }
                    }

                    AnimateCard(i, false, tableCardIndex);
                    yield return new WaitForSeconds(0.077f);
                }
            }
        }
    }

    /// <summary>
    /// The first seat found in WinnerIds receives the cards. Cards from every other active seat fly
    /// to it, and then the extra tie cards come from the deck. For example, 5 table cards and 3
    /// active seats give 2 cards from the deck.
    /// </summary>
    IEnumerator SendWonCardsToPlayer(GameEndPacket gameEndPacket)
    {
        int winnerIndex = -1;
        for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
        {
            string pid = gameController.tableData.availableSeats[i];
            if (!string.IsNullOrEmpty(pid))
            {
                if (gameEndPacket.WinnerIds.Contains(pid))
                {
                    winnerIndex = i;
                    break;
                }
            }
        }

        for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
        {
            string pid = gameController.tableData.availableSeats[i];
            if (!string.IsNullOrEmpty(pid))
            {
                if (gameController.tableData.activeUsers.ContainsKey(pid))
                {
                    if (i != winnerIndex)
                    {
                        AnimateCard(i, false, -1, winnerIndex);
                        yield return new WaitForSeconds(0.077f);
                    }
                }
            }
        }

        int roundCards = 0;
        for (int i = 0; i < gameController.tableData.availableSeats.Count; i++)
        {
            string pid = gameController.tableData.availableSeats[i];
            if (!string.IsNullOrEmpty(pid))
            {
                if (gameController.tableData.activeUsers.ContainsKey(pid))
                {
                    roundCards++;
                }
            }
        }
        for (int i = 0; i < gameController.tableData.cards.Count - roundCards; i++)
        {
            AnimateCard(winnerIndex, true);
            yield return new WaitForSeconds(0.077f);
        }
    }

    /// <summary>
    /// Spawns a card back under cardDeck and tweens it over 0.3 seconds. In each branch the card is
    /// first placed at the second value of every Set call, and the first value is the other end of
    /// the tween. Seat positions are converted into cardDeck's local space because the card is
    /// parented there.
    /// </summary>
    void AnimateCard(int seatIn, bool fromDeck, int tableCardIndex = -1, int toSeatIn = -1)
    {
        soundManager.PlaySound(SOUND_TYPES.CARD_PLACE);

        GameCardBack gameCard = container.Resolve<GameCardBack>();
        gameCard.ResetTransformUnder(cardDeck.transform);
        Transform toCenter = centerCards[seatIn].transform;
        EasyTween easyTween = gameCard.GetComponent<EasyTween>();

        // The curve runs from 0 to 1 with an outgoing tangent of 1 at the start and a flat
        // incoming tangent at the end, so the motion eases into its end point.
        Keyframe[] keyframes = new Keyframe[2];
        keyframes[0] = new Keyframe(0, 0)
        {
            outTangent = 1
        };
        keyframes[1] = new Keyframe(1, 1)
        {
            inTangent = 0
        };
        AnimationCurve curveRotation = new AnimationCurve(keyframes);
        AnimationCurve curvePosition = new AnimationCurve(keyframes);
        // fromDeck moves a card from the deck origin, or from a table card when an index is given,
        // to the seat centre. Otherwise the card leaves the seat centre for the deck origin, or
        // for another seat's centre when toSeatIn is set.
        if (fromDeck)
        {
            Vector3 start = Vector3.zero;
            if(tableCardIndex != -1)
            {
                start = tableCards[tableCardIndex].transform.localPosition;
            }
            gameCard.transform.localPosition = start;
            gameCard.transform.localScale = Vector3.one * 0.9f;
            gameCard.transform.localEulerAngles = Vector3.forward * 360;
            easyTween.SetAnimationRotation(Vector3.zero, Vector3.forward * 360, curveRotation, curveRotation);
            easyTween.SetAnimationPosition(cardDeck.transform.InverseTransformPoint(toCenter.position), start, curvePosition, curvePosition);
            easyTween.SetAnimationScale(toCenter.localScale, Vector3.one * 0.9f, curvePosition, curvePosition);
        }
        else
        {
            if (toSeatIn == -1)
            {
                gameCard.transform.localPosition = cardDeck.transform.InverseTransformPoint(toCenter.position);
                gameCard.transform.localScale = toCenter.localScale;
                gameCard.transform.localEulerAngles = Vector3.zero;
                easyTween.SetAnimationRotation(Vector3.forward * 360, Vector3.zero, curveRotation, curveRotation);
                easyTween.SetAnimationPosition(Vector3.zero, cardDeck.transform.InverseTransformPoint(toCenter.position), curvePosition, curvePosition);
                easyTween.SetAnimationScale(Vector3.one * 0.9f, toCenter.localScale, curvePosition, curvePosition);
            }
            else
            {
                Transform toSeatInCenter = centerCards[toSeatIn].transform;
                gameCard.transform.localPosition = cardDeck.transform.InverseTransformPoint(toCenter.position);
                gameCard.transform.localScale = toCenter.localScale;
                gameCard.transform.localEulerAngles = Vector3.zero;
                easyTween.SetAnimationRotation(Vector3.forward * 360, Vector3.zero, curveRotation, curveRotation);
                easyTween.SetAnimationPosition(cardDeck.transform.InverseTransformPoint(toSeatInCenter.position), cardDeck.transform.InverseTransformPoint(toCenter.position), curvePosition, curvePosition);
                easyTween.SetAnimationScale(toSeatInCenter.localScale, toCenter.localScale, curvePosition, curvePosition);
            }
        }
        
        easyTween.SetAnimatioDuration(0.3f);
        easyTween.OpenCloseObjectAnimation();
    }

    /// <summary>
    /// Animates the fill of the current player's timer. Time is decremented in milliseconds using
    /// unscaled time, so Time.timeScale has no effect on it. For example, with turnTimer 15000 and
    /// 6000 remaining, the ratio is 0.4 and the fill turns orange. A remaining time larger than
    /// turnTimer is capped, giving a full fill.
    /// </summary>
    IEnumerator StartCurrentUserTimer()
    {
        string pid = gameController.tableData.currentUserId;
        if (!string.IsNullOrEmpty(pid))
        {
            soundManager.PlaySound(SOUND_TYPES.CLOCK_COUNTDOWN_2);

            GamePlayerData playerData = gameController.gamePlayerData[pid];
            Image timer = timers[playerData.SeatIndex];

            float totalTime = gameController.roomInfo.turnTimer;
            float timeRemaining = gameController.timer;
            while (timeRemaining > 0 && totalTime > 0)
            {
                float timeCapped = Mathf.Min(timeRemaining, totalTime);
                float result = timeCapped / totalTime;
                timer.fillAmount = result;
                if (result > 0.5f && timer.color != yellow)
                {
                    timer.color = yellow;
                }
                else if (result > 0.2f && result <= 0.5f && timer.color != orange)
                {
                    timer.color = orange;
                }
                else if (result <= 0.2f && timer.color != red)
                {
                    timer.color = red;
                }
                yield return null;
                timeRemaining -= Time.unscaledDeltaTime * 1000;
            }
            // The fill is cleared once the time runs out or when either time value is not
            // positive.
            timer.fillAmount = 0;
        }
    }

    /// <summary>
    /// Does nothing until a timer has been started. It stops the countdown sound and the coroutine,
    /// then clears the fill on the current player's seat.
    /// </summary>
    void StopTimer()
    {
        if(timer != null)
        {
            soundManager.StopSound(SOUND_TYPES.CLOCK_COUNTDOWN_2);
            StopCoroutine(timer);
            string pid = gameController.tableData.currentUserId;
            if(!string.IsNullOrEmpty(pid))
            {
                GamePlayerData playerData = gameController.gamePlayerData[pid];
                Image timerImage = timers[playerData.SeatIndex];
                timerImage.fillAmount = 0;
            }
        }
    }

    /// <summary>
    /// Cancels any running fade and any pending fade-out, so an earlier message cannot fade out the
    /// new one. It then sets the text, fades in over 0.3 seconds, and fades out after duration
    /// seconds.
    /// </summary>
    void ShowGameMessage(string message, float duration = 5)
    {
        if (fadeInOut != null)
        {
            StopCoroutine(fadeInOut);
            fadeInOut = null;
        }

        if (delayedFadeOut != null)
        {
            StopCoroutine(delayedFadeOut);
            delayedFadeOut = null;
        }

        gameMessages.SetActive(false);
        gameMessages.GetComponentInChildren<TextMeshProUGUI>().SetText(message);

        fadeInOut = StartCoroutine(Utils.FadeTo(gameMessages, 1, 0.3f));
        delayedFadeOut = Utils.Invoke(this, () =>
        {
            if (fadeInOut != null)
            {
                StopCoroutine(fadeInOut);
                fadeInOut = null;
            }
            fadeInOut = StartCoroutine(Utils.FadeTo(gameMessages, 0, 0.3f));
        }, duration);
    }

    /// <summary>
    /// Stops all sounds and unsubscribes the four handlers registered in Init, so packets that
    /// arrive later no longer reach this destroyed presenter.
    /// </summary>
    public override void OnPresenterDestroy()
    {
        this.soundManager.StopAllSounds();
        app.Unsubscribe("roomJoinAck", OnRoomJoinAck);
        app.Unsubscribe("gameStart", OnGameStart);
        app.Unsubscribe("gameEnd", OnGameEnd);
        app.Unsubscribe("chatUpdated", OnChatUpdate);
    }
}
