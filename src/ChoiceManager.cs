/*
 * Runs a branching story scene in which each step loads a string array into currentDialogue, and
 * StartDialogue types its first line. In Update, Space either completes the line being typed or
 * calls NextLine. When an array runs out, NextLine picks the next step by matching text in that
 * array's first line. Choice steps show buttons and set showingChoice, so Space is ignored until a
 * button handler calls HideAllButtons and loads the next array. ClothMiniGame resumes the story
 * through the public MiniGameCompleted, and StartKirillStory is a public entry for the later
 * scene.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;

public class ChoiceManager : MonoBehaviour
{
    [Header("UI Elements")]
    public Button menuButton;
    public TextMeshProUGUI dialogueText;
    public Image portraitImage;
    public GameObject dialoguePanel;
    public Button choice1Button;
    public Button choice2Button;
    public Button xRayButton;
    public Button wipeButton;
    public Button foodButton1;
    public Button foodButton2;
    public Button feedDinoButton;
    public Button helpKirillButton;
    public Button revengeButton;

    [Header("Backgrounds")]
    public SpriteRenderer backgroundRenderer;
    public Sprite background1;
    public Sprite background2;
    public Sprite background3;
    public Sprite background4;
    public Sprite background5;
    public Sprite background55;
    public Sprite background6;
    public Sprite background7;
    public Sprite background8;
    public Sprite background9;
    public Sprite background10;
    public Sprite background11;
    public Sprite background12;
    public Sprite background13;
    public Sprite background14;
    public Sprite background15;
    public Sprite background16;

    [Header("Portraits")]
    public Sprite vladPortrait;
    public Sprite kirillPortrait;
    public Sprite dinoPortrait;

    [Header("Mini-Game")]
    public GameObject clothObject;

    [Header("Dino Feeding Game")]
    public DinoFeedingGame dinoGame;

    /// <summary>
    /// The array being shown; it is null until the first choice is made, which Update checks before
    /// paging. Its first element also tells NextLine which step has just finished.
    /// </summary>
    private string[] currentDialogue;
    /// <summary>
    /// Index into currentDialogue; NextLine can push it to or past the array length, and
    /// ManageKirillBackgrounds polls it each frame.
    /// </summary>
    private int currentLine;
    private bool isTyping;
    /// <summary>
    /// True while choice buttons wait for a click; it stops Space from paging.
    /// </summary>
    private bool showingChoice;
    private bool foodChoiceMade;
    private bool afterMiniGame;
    private bool kirillStoryStarted;
    private string selectedFood = "";
    private Coroutine typingCoroutine;

    private bool sceneJustLoaded = true;

void Start()
{
    backgroundRenderer.sprite = background1;
    dialogueText.text = "Яйцо мерцает странным светом. Что делать?";

    choice1Button.onClick.AddListener(ChooseAlone);
    choice2Button.onClick.AddListener(ChooseWithTeam);
    xRayButton.onClick.AddListener(ChooseXRay);
    wipeButton.onClick.AddListener(ChooseWipe);
    foodButton1.onClick.AddListener(ChooseShproti);
    foodButton2.onClick.AddListener(ChooseChocolate);
    feedDinoButton.onClick.AddListener(ShowFeedDinoIntro);
    helpKirillButton.onClick.AddListener(ChooseHelpKirill);
    revengeButton.onClick.AddListener(ChooseRevenge);
    
    // ShowFirstChoice never touches the two Kirill buttons, so they are hidden here at startup.
    helpKirillButton.gameObject.SetActive(false);
    revengeButton.gameObject.SetActive(false);

    // Добавляем обработчик для menuButton
    menuButton.onClick.AddListener(ReturnToMenu);
    
    // Всегда начинаем новую историю при запуске из главного меню
    ResetGameState();
    // StartNewGame removes every listener from the nine story buttons and adds them again, so the
    // AddListener calls above still leave one handler per button. menuButton keeps its single
    // listener.
    StartNewGame();
    ShowFirstChoice();
    
    HideFoodButtons();
    feedDinoButton.gameObject.SetActive(false);
    
    // ВСЕГДА начинаем новую историю при запуске из главного меню
    // Проверяем, это первый запуск или нет
    if (ShouldStartFromBeginning())
    {
        // ShouldStartFromBeginning returns true on both of its paths, so Start ends here after
        // this second reset, with the opening prompt and the first choice on screen.
        ResetGameState(); // Принудительный сброс прогресса
        // После сброса просто выходим из Start
        return;
    }
    
    // Загрузка состояния игры - если не нужно начинать заново
    LoadGameState();
}

    // Метод для возврата в главное меню
    void ReturnToMenu()
    {
        // Loading by name needs a scene called MainMenu in the build settings; nothing of the
        // story state is saved before this scene unloads.
        SceneManager.LoadScene("MainMenu");
    }

/// <summary>
/// On the first run it sets GameStartedBefore to 1 and saves it; the result is true whether or not
/// the key was already set.
/// </summary>
bool ShouldStartFromBeginning()
{
    // Проверяем, первый ли это запуск игры
    if (PlayerPrefs.GetInt("GameStartedBefore", 0) == 0)
    {
        PlayerPrefs.SetInt("GameStartedBefore", 1);
        PlayerPrefs.Save();
        return true; // ПЕРВЫЙ запуск - начинаем с начала
    }

    // НЕ первый запуск - возвращаем true, чтобы начать с начала
    return true;
}

    /// <summary>
    /// Restores only the opening background, prompt and first choice; no stored progress is read.
    /// </summary>
    void LoadGameState()
    {
        // Сбрасываем к началу
        backgroundRenderer.sprite = background1;
        dialogueText.text = "Яйцо мерцает странным светом. Что делать?";

        ShowFirstChoice();
    }

    /// <summary>
    /// Clears every story flag and returns the screen to the opening prompt and first choice,
    /// without touching PlayerPrefs or button listeners.
    /// </summary>
    void ResetGameState()
    {
        currentDialogue = null;
        currentLine = 0;
        isTyping = false;
        showingChoice = false;
        foodChoiceMade = false;
        selectedFood = "";
        afterMiniGame = false;
        kirillStoryStarted = false;

        backgroundRenderer.sprite = background1;
        dialogueText.text = "Яйцо мерцает странным светом. Что делать?";
        
        // При ресете всегда показываем первый выбор
        ShowFirstChoice();

        sceneJustLoaded = false;
    }

    // Дополнительный метод для полного сброса всей игры
    void ResetAllProgress()
    {
        // Сбрасываем все PlayerPrefs для игры
        PlayerPrefs.DeleteAll();
        // DeleteAll above removes every PlayerPrefs key of the application, GameStartedBefore
        // included, and Save writes the emptied store at once.
        PlayerPrefs.Save();
        
        // Сбрасываем состояние остальных компонентов
        if (dinoGame != null)
        {
            dinoGame.ResetGameProgress();
        }
        
        // Сбрасываем состояние текущего менеджера
        ResetGameState();
        
        // Обновляем UI
        dialogueText.text = "Прогресс сброшен! Игра начинается заново.";
    }

    /// <summary>
    /// Does the same flag reset as ResetGameState, writes 0 to the FirstExitCompleted preference
    /// and rebuilds the button listeners, so calling it again never stacks duplicate handlers.
    /// </summary>
    void StartNewGame()
    {
        // Сбрасываем состояние
        currentDialogue = null;
        currentLine = 0;
        isTyping = false;
        showingChoice = false;
        foodChoiceMade = false;
        selectedFood = "";
        afterMiniGame = false;
        kirillStoryStarted = false;

        // Сбрасываем сохраненное состояние для новой игры
        PlayerPrefs.SetInt("FirstExitCompleted", 0);
        PlayerPrefs.Save();

        // Сбрасываем к начальному состоянию
        backgroundRenderer.sprite = background1;
        dialogueText.text = "Яйцо мерцает странным светом. Что делать?";
        
        // Убираем все слушатели и добавляем заново
        choice1Button.onClick.RemoveAllListeners();
        choice2Button.onClick.RemoveAllListeners();
        xRayButton.onClick.RemoveAllListeners();
        wipeButton.onClick.RemoveAllListeners();
        foodButton1.onClick.RemoveAllListeners();
        foodButton2.onClick.RemoveAllListeners();
        feedDinoButton.onClick.RemoveAllListeners();
        helpKirillButton.onClick.RemoveAllListeners();
        revengeButton.onClick.RemoveAllListeners();
        
        // Добавляем слушатели заново
        choice1Button.onClick.AddListener(ChooseAlone);
        choice2Button.onClick.AddListener(ChooseWithTeam);
        xRayButton.onClick.AddListener(ChooseXRay);
        wipeButton.onClick.AddListener(ChooseWipe);
        foodButton1.onClick.AddListener(ChooseShproti);
        foodButton2.onClick.AddListener(ChooseChocolate);
        feedDinoButton.onClick.AddListener(ShowFeedDinoIntro);
        helpKirillButton.onClick.AddListener(ChooseHelpKirill);
        revengeButton.onClick.AddListener(ChooseRevenge);

        ShowFirstChoice();
        // HideAllButtons also hides the Kirill buttons and clears showingChoice, which
        // ShowFirstChoice alone leaves as they were. The second ShowFirstChoice then brings back
        // the two opening buttons and sets showingChoice true again.
        HideAllButtons();
        ShowFirstChoice();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Space has two roles: while TypeLine is still writing, the first press stops it and
            // puts the full line on screen, and the next press advances. Paging is skipped while
            // buttons are shown or before any dialogue has been loaded.
            if (isTyping)
            {
                if (typingCoroutine != null)
                {
                    StopCoroutine(typingCoroutine);
                }
                // currentLine still indexes the line being typed, because NextLine moves it only
                // before starting a new line.
                dialogueText.text = currentDialogue[currentLine];
                isTyping = false;
            }
            else if (currentDialogue != null && !showingChoice)
            {
                NextLine();
            }
        }
    }

    void HideFoodButtons()
    {
        foodButton1.gameObject.SetActive(false);
        foodButton2.gameObject.SetActive(false);
    }

    void ShowFoodChoice()
    {
        // Sets showingChoice so Space cannot page while the two food buttons wait; the portrait is
        // hidden because the prompt has no speaker.
        showingChoice = true;

        foodButton1.gameObject.SetActive(true);
        foodButton2.gameObject.SetActive(true);

        dialogueText.text = "Что взять динозаврику?";
        portraitImage.gameObject.SetActive(false);
    }

/// <summary>
/// Writes no prompt text, because callers set it themselves; it also leaves the Kirill buttons as
/// they are.
/// </summary>
void ShowFirstChoice()
{
    choice1Button.gameObject.SetActive(true);
    choice2Button.gameObject.SetActive(true);
    xRayButton.gameObject.SetActive(false);
    wipeButton.gameObject.SetActive(false);

    HideFoodButtons();
    feedDinoButton.gameObject.SetActive(false);

    showingChoice = true;
    portraitImage.gameObject.SetActive(false);
}

    void ShowSecondChoice()
    {
        choice1Button.gameObject.SetActive(false);
        choice2Button.gameObject.SetActive(false);

        xRayButton.gameObject.SetActive(true);
        wipeButton.gameObject.SetActive(true);

        HideFoodButtons();
        feedDinoButton.gameObject.SetActive(false);
        showingChoice = true;

        dialogueText.text = "Как исследовать яйцо?";
        portraitImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// A one-line branch; once it is paged past, NextLine matches its first line and shows the
    /// X-ray or wipe choice.
    /// </summary>
    void ChooseAlone()
    {
        HideAllButtons();
        backgroundRenderer.sprite = background2;
        currentDialogue = new string[] {
            "Влад: 'Все вон! ПРОЧЬ!'"
        };
        currentLine = 0;
        StartDialogue();
    }

    /// <summary>
    /// A seven-line branch that ends in the same X-ray or wipe choice as ChooseAlone; NextLine
    /// recognises it by its first line.
    /// </summary>
    void ChooseWithTeam()
    {
        HideAllButtons();
        backgroundRenderer.sprite = background3;
        currentDialogue = new string[] {
            "Влад: 'Оно излучает свет. С чем это связано?'",
            "Кирилл: 'Э-э... Ты сошёл с ума. Обычное яйцо.'",
            "Кирилл отмахнулся, зевая.",
            "Кирилл: 'Ох... Если ты действительно думаешь, что это инопланетное яйцо, то проверь под рентгеновским лучом.'",
            "Кирилл ушёл, оставив Влада в раздумьях",
            "Влад: 'Ну и иди! Без тебя справлюсь.'",
            "Прошипел Влад сквозь зубы и грубовато."
        };
        currentLine = 0;
        StartDialogue();
    }

    /// <summary>
    /// Its four lines lead, through NextLine, straight to StartDinoStory without any mini-game.
    /// </summary>
    void ChooseXRay()
    {
        HideAllButtons();
        backgroundRenderer.sprite = background4;
        afterMiniGame = false;
        currentDialogue = new string[] {
            "Влад включает рентгеновский аппарат.",
            "Яйцо начинает светиться ярче.",
            "Влад: 'Что происходит?!'",
            "Яйцо трескается. Кто-то шевелится внутри!"
        };
        currentLine = 0;
        StartDialogue();
    }

    void ChooseWipe()
    {
        HideAllButtons();
        backgroundRenderer.sprite = background5;
        
        showingChoice = false;
        afterMiniGame = true;
        
        // Only a ClothMiniGame on clothObject is started; without one, nothing in this class calls
        // MiniGameCompleted.
        if (clothObject != null)
        {
            ClothMiniGame clothGame = clothObject.GetComponent<ClothMiniGame>();
            if (clothGame != null)
            {
                clothGame.StartGame();
            }
        }
        
        // These two lines are typed while the cloth game runs. NextLine does nothing when they
        // end, so the story waits for MiniGameCompleted.
        currentDialogue = new string[] {
            "Влад берёт тряпку и начинает протирать яйцо...",
            "Водите тряпкой чтобы очистить пятна! (Зажмите ЛКМ и водите)"
        };
        currentLine = 0;
        StartDialogue();
    }

    /// <summary>
    /// Called by ClothMiniGame when cleaning is done. It replaces the wipe lines even mid-typing,
    /// since ShowLine stops the running TypeLine first. After its five lines, NextLine goes on to
    /// StartDinoStory.
    /// </summary>
    public void MiniGameCompleted()
    {
        currentDialogue = new string[] {
            "Отлично! Яйцо полностью очищено.",
            "Оно стало чистым и начало светиться.",
            "Влад: 'Оно... тёплое? Оно... живое?'",
            "Внезапно яйцо треснуло!",
            "Что-то шевелится внутри..."
        };
        currentLine = 0;
        StartDialogue();
    }

    void StartDinoStory()
    {
        backgroundRenderer.sprite = background55;

        currentDialogue = new string[] {
            "Яйцо раскололось и скорлупки отлетели, а в яйце сидит маленький фиолетовый динозаврик.",
            "Влад: 'Б-боги... Это настоящий динозавр? Такой милый...'",
            "Промямлил Влад, не веря своим глазам, и ущипнул себя за бок.",
            "???: 'Р-р-р... Нужна... еда! Принеси!'",
            "Прорычал динозавр с русским акцентом, разевая пасть шире.",
            "Влад: 'Э-э... я...'",
            "Влад не мог вымолвить ни слова, потому что не мог осознать увиденное. Он раскрыл очи, быстро-быстро моргая.",
            "???: 'Чего... у-р-ставился, ко-р-жаный?'",
            "Прорычал динозаврик. Влад мялся, но вскоре принял реальность.",
            "Влад: 'Да-да... Я принесу еды... Сейчас!'"
        };

        // background55 stays for 0.1 seconds of scaled time before ChangeToBackground6 swaps in
        // background6, while the first line already starts typing.
        StartCoroutine(ChangeToBackground6());

        currentLine = 0;
        StartDialogue();
    }

    IEnumerator ChangeToBackground6()
    {
        yield return new WaitForSeconds(0.1f);
        backgroundRenderer.sprite = background6;
    }

    void ChooseShproti()
    {
        selectedFood = "shproti";
        foodChoiceMade = true;
        HideAllButtons();
        ContinueDinoStory();
    }

    void ChooseChocolate()
    {
        selectedFood = "chocolate";
        foodChoiceMade = true;
        HideAllButtons();
        ContinueDinoStory();
    }

    /// <summary>
    /// Any selectedFood other than shproti falls to the chocolate line. NextLine recognises either
    /// first line and then shows the feed button.
    /// </summary>
    void ContinueDinoStory()
    {
        backgroundRenderer.sprite = background7;

        string foodText = "";
        if (selectedFood == "shproti")
        {
            foodText = "Владу удалось отыскать несколько консерв со шпротами.";
        }
        else
        {
            foodText = "Влад вынул коробку шоколадных батончиков.";
        }

        currentDialogue = new string[] {
            foodText,
            "???: 'Это... вкусно, ко-р-жаный... Д-р-авай ещё!'",
            "Прорычал динозаврик, глотая пищу."
        };
        currentLine = 0;
        StartDialogue();
    }

    /// <summary>
    /// Leaves the other buttons as they are; both callers arrive after HideAllButtons has already
    /// run in a choice handler.
    /// </summary>
    void ShowFeedDinoButton()
    {
        showingChoice = true;
        feedDinoButton.gameObject.SetActive(true);

        dialogueText.text = "Покормить динозаврика?";
        portraitImage.gameObject.SetActive(false);
    }

    void ShowFeedDinoIntro()
    {
        HideAllButtons();

        // The last line asks for Space; the press that pages past it makes NextLine call
        // StartFeedingGame.
        currentDialogue = new string[] {
            "Динозаврик хочет есть!",
            "Ловите падающую еду:",
            "Управление: A - влево, D - вправо",
            "Нажмите ПРОБЕЛ чтобы начать..."
        };
        currentLine = 0;
        StartDialogue();
    }

    void StartFeedingGame()
    {
        HideAllButtons();

        // The panel stays hidden during the feeding game; StartKirillStory shows it again.
        if (dialoguePanel != null)
        {
            dialoguePanel.SetActive(false);
        }

        if (dinoGame != null)
        {
            dinoGame.StartGame();
        }
    }

    /// <summary>
    /// Besides hiding all nine story buttons, it clears showingChoice, so every handler that calls
    /// it lets Space page the next dialogue.
    /// </summary>
    void HideAllButtons()
    {
        choice1Button.gameObject.SetActive(false);
        choice2Button.gameObject.SetActive(false);
        xRayButton.gameObject.SetActive(false);
        wipeButton.gameObject.SetActive(false);
        foodButton1.gameObject.SetActive(false);
        foodButton2.gameObject.SetActive(false);
        feedDinoButton.gameObject.SetActive(false);
        helpKirillButton.gameObject.SetActive(false);
        revengeButton.gameObject.SetActive(false);
        showingChoice = false;
    }

    void StartDialogue()
    {
        // Expects a non-empty currentDialogue with currentLine already set; every caller sets
        // currentLine to 0 first.
        ShowLine(currentDialogue[currentLine]);
    }

    /// <summary>
    /// Advances one line. Once the index reaches the array length, the first line of the finished
    /// array picks the next step, tested top to bottom with the first match winning. For example,
    /// ChooseAlone's one-line array gives currentLine 1, equal to its length, and its first line
    /// matches the first test, so the second choice appears. Editing any first line used in these
    /// tests changes the route.
    /// </summary>
    void NextLine()
    {
        currentLine++;

        if (currentLine < currentDialogue.Length)
        {
            ShowLine(currentDialogue[currentLine]);
        }
        else
        {
            if (currentDialogue[0].Contains("Все вон") ||
                currentDialogue[0].Contains("Оно излучает"))
            {
                ShowSecondChoice();
            }
            else if (currentDialogue[0].Contains("Влад включает"))
            {
                StartDinoStory();
            }
            else if (currentDialogue[0].Contains("Влад берёт"))
            {
                // НИЧЕГО не делаем здесь - мини-игра сама управляет диалогом
            }
            else if (currentDialogue[0].Contains("Отлично! Яйцо полностью очищено"))
            {
                StartDinoStory();
            }
            else if (currentDialogue[0].Contains("Яйцо раскололось"))
            {
                ShowFoodChoice();
            }
            else if (currentDialogue[0].Contains("Владу удалось") ||
                     currentDialogue[0].Contains("Влад вынул"))
            {
                ShowFeedDinoButton();
            }
            else if (currentDialogue[0].Contains("Динозаврик хочет есть"))
            {
                StartFeedingGame();
            }
            else if (currentDialogue[0].Contains("Двери лаборатории"))
            {
                ShowKirillChoice();
            }
            else if (currentDialogue[0].Contains("Влад вытягивает") || currentDialogue[0].Contains("Влад: 'Нет."))
            {
                // Была выбрана одна из концовок, показываем кнопку для кормления динозаврика
                StartCoroutine(ShowFeedButtonAfterDelay(2f));
            }
        }
    }

    void ShowLine(string line)
    {
        // The portrait follows the first tag found anywhere in the line, tested in the order Vlad,
        // ???, Kirill; a line with none of them, such as narration, hides it.
        if (line.Contains("Влад:"))
        {
            portraitImage.sprite = vladPortrait;
            portraitImage.gameObject.SetActive(true);
        }
        else if (line.Contains("???:"))
        {
            portraitImage.sprite = dinoPortrait;
            portraitImage.gameObject.SetActive(true);
        }
        else if (line.Contains("Кирилл:"))
        {
            portraitImage.sprite = kirillPortrait;
            portraitImage.gameObject.SetActive(true);
        }
        else
        {
            portraitImage.gameObject.SetActive(false);
        }

        // Only one TypeLine may write to dialogueText at a time, so a running one is stopped
        // before the new line starts.
        if (typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
        }
        typingCoroutine = StartCoroutine(TypeLine(line));
    }

    // Метод для показа кнопки кормления после диалога
    IEnumerator ShowFeedButtonAfterDelay(float delay)
    {
        // WaitForSeconds counts scaled time; after two seconds the feed button and its prompt
        // replace the finished ending text.
        yield return new WaitForSeconds(delay);
        // Статуса динозаврика нет - показываем кнопку для кормления по умолчанию
        ShowFeedDinoButton();
    }

    /// <summary>
    /// Writes the line one character per step, waiting at least 0.02 seconds between characters, so
    /// a 50-character line takes about a second or more. When Update stops it early, isTyping is
    /// cleared there rather than here.
    /// </summary>
    IEnumerator TypeLine(string line)
    {
        isTyping = true;
        dialogueText.text = "";

        foreach (char letter in line)
        {
            dialogueText.text += letter;
            yield return new WaitForSeconds(0.02f);
        }

        isTyping = false;   
    }

    // === НОВЫЙ СЮЖЕТ ДЛЯ КИРИЛЛА ===
    public void StartKirillStory()
    {
        // This public entry is not called from within this class. It reopens the panel that
        // StartFeedingGame hid and plays a 23-line scene, whose first line NextLine matches at the
        // end to show the Kirill choice.
        kirillStoryStarted = true;
        HideAllButtons();

        if (dialoguePanel != null)
        {
            dialoguePanel.SetActive(true);
        }

        if (dialogueText != null)
        {
            dialogueText.text = "";
        }

        currentDialogue = new string[] {
            "Двери лаборатории раскрылись под противным звуком срабатывания ключ-карты. В проёме стоит Кирилл.",
            "Кирилл: 'Хей, Влад! Ты не помнишь куда мы клали консервы? Вроде, я их на складе видел, а сейчас найти не могу.'",
            "Влад повернул голову, ставя очередную коробку провизии рядом с динозавриком.",
            "Влад: 'Хм... Как видишь, всё здесь! ...'",
            "Ответил Влад, скрестив руки на торсе, но Кирилл не дал ему закончить.",
            "Кирилл: 'Ух! А это что за амфибия? Ты ей все наши запасы скармливаешь?!'",
            "Кирилл замахнулся рукой от злости и... страха перед начальством.",
            "???: 'Ну-ка, опусти конечность, белобр-р-ысый.'",
            "Кирилл: 'Что за?'",
            "Кирилл оглянулся, рассматривая лабораторию в поисках человека.",
            "???: 'П-р-равее... Ниже... Левее... Вот так. Да, это я!'",
            "Прорычал динозаврик.",
            "Кирилл: 'Надо пить поменьше кофе...'",
            "Кирилл раскрыл глаза, отходя назад.",
            "Влад: 'Чего? ... Это динозавр. Он вылупился из яйца.'",
            "Влад сказал, на удивление, спокойно. Видимо, уже привык.",
            "Кирилл: 'С-серьёзно? Это же прорыв! Я пойду расскажу начальству!'",
            "Кирилл восторженно развернулся, фантазируя о премии.",
            "???: 'Стоять! Не нр-р-авишься мне ты, белобр-р-ысый.'",
            "Разозлился динозаврик, вырабатывая слюну. Плевок попал прямо в ноги Кирилла. Кирилл обездвижен в клейкой массе.",
            "Кирилл: 'Э-э-э!!! Вот же, амфибия-переросток!!'",
            "Кирилл попытался выбраться, но безуспешно.",
            "Кирилл: 'Помоги, Влад!'"
        };

        currentLine = 0;
        StartDialogue();

        // Start coroutine to manage background changes
        StartCoroutine(ManageKirillBackgrounds());
    }

    /// <summary>
    /// Polls the shared currentLine once per frame and switches background at indices 6, 10 and 18
    /// of the Kirill scene. It finishes at index 18, before the choice that follows index 22, so
    /// later arrays that reset currentLine to 0 cannot send it back. If another array replaced this
    /// one before those indices, the loop would go on waiting on that array's index.
    /// </summary>
    IEnumerator ManageKirillBackgrounds()
    {
        // Background sequence:
        // - background11: frames 0-5
        // - background12: frames 6-9
        // - background13: frames 10-17
        // - background14: frames 18-22 (waiting for choice)

        // Wait until we reach line 6 (frame 6)
        backgroundRenderer.sprite = background11;
        while (currentLine < 6)
        {
            yield return null;
        }

        // Wait until we reach line 10 (frame 10)
        backgroundRenderer.sprite = background12;
        while (currentLine < 10)
        {
            yield return null;
        }

        // Wait until we reach line 18 (frame 18)
        backgroundRenderer.sprite = background13;
        while (currentLine < 18)
        {
            yield return null;
        }

        // Stay on background14 for the rest (lines 18-22)
        backgroundRenderer.sprite = background14;
    }

    /// <summary>
    /// HideAllButtons also clears showingChoice, so Space pages this ending.
    /// </summary>
    void ChooseHelpKirill()
    {
        HideAllButtons();

        backgroundRenderer.sprite = background15;

        // A single-line ending. NextLine matches its first line and, after the next Space, starts
        // the two-second delay that brings back the feed button.
        currentDialogue = new string[] {
            "Влад вытягивает Кирилла из вязкой массы, но динозаврик закрыл двери."
        };

        currentLine = 0;
        StartDialogue();
    }

    void ChooseRevenge()
    {
        HideAllButtons();

        backgroundRenderer.sprite = background16;

        // Its first line, Vlad's refusal, sends NextLine to the same delayed feed button as the
        // other ending once the third line is paged past.
        currentDialogue = new string[] {
            "Влад: 'Нет. Ты отказался помогать мне изучать яйцо, поэтому оставайся здесь!'",
            "Кирилл: 'Но это же мелочь!'",
            "Влад молчит, строга смотря на друга. Динозаврик закрывает дверь."
        };

        currentLine = 0;
        StartDialogue();
    }

    /// <summary>
    /// Hides the other story buttons one by one rather than calling HideAllButtons, which would
    /// also hide the Kirill buttons and clear the showingChoice flag set above.
    /// </summary>
    void ShowKirillChoice()
    {
        showingChoice = true;

        helpKirillButton.gameObject.SetActive(true);
        revengeButton.gameObject.SetActive(true);

        choice1Button.gameObject.SetActive(false);
        choice2Button.gameObject.SetActive(false);
        xRayButton.gameObject.SetActive(false);
        wipeButton.gameObject.SetActive(false);
        foodButton1.gameObject.SetActive(false);
        foodButton2.gameObject.SetActive(false);
        feedDinoButton.gameObject.SetActive(false);

        dialogueText.text = "Что делать?";
        portraitImage.gameObject.SetActive(false);
    }
}
