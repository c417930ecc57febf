/*
 * Runs a level-based game loop. Each numbered level scene is loaded additively beside a base
 * "GameScene", and every GameElement in it is wired to the camera, the input and this controller.
 * Each frame the controller checks deaths to decide whether to advance, offer one rewarded-ad
 * continue per run, or end the run. GameStates picks which canvas and post-processing are shown.
 * Update handles the back button, the state timers and ad polling in that order, then touches
 * level elements only while a scene is loaded. The highscore, the games-played count and the
 * ad-provider rotation index are saved as plain numbers under the persistent data path.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameController : MonoBehaviour {
	/// <summary>
	/// EndGame raises the games-played counter, and ShowInterstitialAds only tries a provider once
	/// the counter reaches 3; a shown interstitial or rewarded ad resets it to 0.
	/// </summary>
	public const int GAMES_TO_PLAY_UNTIL_AD = 3;
	/// <summary>
	/// IncrementScore counts levels passed up to this cap and enables skipping when it is reached;
	/// PrevButtonPressed sets the counter straight to the cap.
	/// </summary>
	public const int LEVELS_UNTIL_SKIP = 10;
	/// <summary>
	/// Time.timeScale moves by real seconds times this value, so going from 1.0 to 0.5 takes 0.25 s
	/// of real time.
	/// </summary>
	public const float SLOW_MULTIPLIER = 2.0f;
	public const float SLOW_GAME_SPEED = 0.5f;
	/// <summary>
	/// The resume countdown starts here and drops at twice deltaTime, so Resuming lasts about 1.5
	/// s.
	/// </summary>
	public const float GAME_RESUME_TIME = 3.0f;
	public const float GAME_CONTINUE_TIME = 5.0f;
	/// <summary>
	/// NotThanksButtonPressed cuts the remaining continue window to this value, and
	/// GetNoThanksPercentage measures against it.
	/// </summary>
	public const float GAME_CONTINUE_UNDERSTANDABLE_TIME = 2.0f;
	public const float RESUME_TIME_DECREASE_MULTIPLIER = 2.0f;
	/// <summary>
	/// Each file name starts with a slash because it is joined straight onto
	/// Application.persistentDataPath.
	/// </summary>
	public const string BEST_SCORE_FILENAME = "/bestScore.txt";
	public const string GAMES_PLAYED_FOR_AD_FILENAME = "/gamesPlayed.txt";
	public const string ADS_PROVIDER_INDEX_FILENAME = "/adProvider.txt";
	/// <summary>
	/// A 1-based, inclusive range of level positions whose levels are shuffled only among
	/// themselves.
	/// </summary>
	private struct ShuffleInterval
	{
		public ShuffleInterval(int st, int fin)
		{
			start = st; finish = fin;
		}
		public int start;
		public int finish;
	}
	public Camera sceneCamera;
	public InputController inputController;
	public int levelCount = 1;

	public enum GameBonuses {
		Immunity,
		Slow,
		Last
	}

	public struct BonusState {
		public float time;
		public bool  active;
	}

	/// <summary>
	/// Indexed by casting GameBonuses; Last is only the count.
	/// </summary>
	private BonusState[] m_bonusStates = new BonusState[(int)GameBonuses.Last];

	public Canvas gameCanvas;
	public Canvas pausedCanvas;
	public Canvas resumeCanvas;
	public Canvas continueCanvas;
	public Canvas creditsCanvas;

	public Text scoreText;
	public Text pauseScoreText;
	public Text highscoreText;

	private bool m_sceneLoaded;
	private bool m_sceneLoading;
	private Scene m_activeScene;
	private Firework m_mainFirework;
	private bool m_playerDead;
	private bool m_allDead;

	private bool m_playerExploded;
	private bool m_playerExploding;


	/// <summary>
	/// Static so that the static GetMaxBetweenScoreAndHighscore can read it.
	/// </summary>
	private static int m_score = 0;

	public enum GameStates {
		Playing,
		Paused,
		Resuming,
		Continue,
		Credits,
		Frozen
	}

	/// <summary>
	/// Set when a reward arrives while a level is loading; UpdateAds retries RewardedCallback every
	/// frame until loading ends.
	/// </summary>
	private bool m_rewardTask;

	private GameStates m_gameState;
	/// <summary>
	/// A 1-based position into m_levelIndices, and 0 before the first load; SetActiveScene advances
	/// it before loading.
	/// </summary>
	private int m_levelIndex;
	private int[] m_levelIndices;
	/// <summary>
	/// A copy of the level order taken by ContinueGamePressed and restored by RewardedCallback, so
	/// a continued run keeps its shuffle.
	/// </summary>
	private int[] m_oldLevelIndices;
	List<ShuffleInterval> m_shuffleIntervals;


	private static int m_highscore;
	private int m_gamesPlayedForInterstitial;
	/// <summary>
	/// Ads rotate round-robin through these providers, starting at m_adsProviderIndex.
	/// </summary>
	private AdHelper[] m_adProviders = new AdHelper[] {new AdmobAdsHelper(), new UnityAdsHelper(), new VungleAdsHelper()};
	private int m_adsProviderIndex;

	private int m_continueScore;
	private int m_continueLevel;

	private int m_succededLevelsToSkip;

	/// <summary>
	/// A nonzero value turns off shuffling, makes every load use that level, and lets ChangeLevel
	/// reload it without a continue offer.
	/// </summary>
	public int testLevel;


	private float m_resumeTime = GAME_RESUME_TIME;
	private float m_continueTime = GAME_CONTINUE_TIME;
	private bool m_canContinueGame = true;
	public bool continueStateContinue = true;

	public bool allowedSkipButton;
	public bool allowedPrevButton;

	/// <summary>
	/// Overwrites any remaining time rather than adding to it; UpdateBonuses counts it down in
	/// unscaled time.
	/// </summary>
	public void SetBonusTime(GameBonuses bonus, float time) {
		m_bonusStates[(int)bonus].time   = time;
		m_bonusStates[(int)bonus].active = true;
	}

	public bool ActiveBonus(GameBonuses bonus) {
		return m_bonusStates[(int)bonus].active;
	}

	/// <summary>
	/// Called on each level load; it does not touch Time.timeScale, which UpdateBonuses then eases
	/// back to 1.
	/// </summary>
	public void ResetBonuses() {
		for(int i = 0; i < (int)GameBonuses.Last; i++)
		{ m_bonusStates[i].active = false; m_bonusStates[i].time = 0.0f; }
	}

	public bool IsGamePlaying() {
		return m_gameState == GameStates.Playing;
	}

	public void PauseButtonPressed() {
		m_gameState = GameStates.Paused;
	}

	/// <summary>
	/// Sets the level position to 0 so that SetActiveScene's increment loads position 1. It does
	/// not unload the current level, so callers unload first.
	/// </summary>
	public void Replay() {
		m_gameState    = GameStates.Playing;
		m_playerDead   = false;
		m_allDead      = false;
		m_playerExploded = false; 
		m_canContinueGame = true;
		m_levelIndex   = 0;
		m_score        = 0;
		m_sceneLoaded  = false;
		CreateLevelIndices();
		StartCoroutine(SetActiveScene());

		UpdateScoreText();
	}

	/// <summary>
	/// Goes into the Resuming countdown rather than straight back to Playing.
	/// </summary>
	public void PauseContinue() {
		m_gameState  = GameStates.Resuming;
		m_resumeTime = GAME_RESUME_TIME;
	}

	public void ReplayPressed() {
		UnloadActiveScene();
		EndGame();
		m_gameState = GameStates.Playing;
	}

	public void CreditsPressed() {
		m_gameState = GameStates.Credits;
	} 

	/// <summary>
	/// If nothing was saved, the current order is kept.
	/// </summary>
	void LoadOldLevels() {
		if(m_oldLevelIndices != null)
		{
			m_levelIndices = new int[m_oldLevelIndices.Length];
			for(int i = 0; i < m_oldLevelIndices.Length; i++)
				m_levelIndices[i] = m_oldLevelIndices[i];
		}
	}

	void SaveOldLevels() {
		if(m_levelIndices != null)
		{
			m_oldLevelIndices = new int[m_levelIndices.Length];
			for(int i = 0; i < m_levelIndices.Length; i++)
				m_oldLevelIndices[i] = m_levelIndices[i];
		}
	}

	/// <summary>
	/// If the level is not loaded (ChangeLevel unloaded it when everything died), the position is
	/// stepped back so SetActiveScene reloads the same level, and the score is kept. If a level is
	/// loaded (for example the continue timed out and a new run began), that run is unloaded and
	/// the snapshot comes back: continueLevel 7 sets the position to 6, and the reload lands on 7.
	/// Both branches use up the run's continue.
	/// </summary>
	public void RewardedCallback() 
	{
		if(!m_sceneLoading) {
			m_rewardTask = false;
			if(!m_sceneLoaded)
			{
				m_gameState = GameStates.Playing;
				m_levelIndex--;
				LoadOldLevels();
				StartCoroutine(SetActiveScene());

				m_canContinueGame = false;
			}
			else
			{
				UnloadActiveScene();
				m_levelIndex = m_continueLevel - 1;
				m_score      = m_continueScore;
				UpdateScoreText();
				m_gameState = GameStates.Playing;
				LoadOldLevels();
				StartCoroutine(SetActiveScene());
				m_canContinueGame = false;
			}
		}
		else
		{
			m_rewardTask = true;
		}
	}

	/// <summary>
	/// The level position is left alone, so SetActiveScene's increment moves on to the next level
	/// without adding to the score.
	/// </summary>
	public void SkipButtonPressed() {
		if(!m_sceneLoading && !m_playerDead) {
			if(m_sceneLoaded)
				UnloadActiveScene();
			m_gameState = GameStates.Playing;
			StartCoroutine(SetActiveScene());
			allowedSkipButton = false;
			allowedPrevButton = true;
			m_succededLevelsToSkip = 0;
		}
	}

	/// <summary>
	/// Subtracting 2 before SetActiveScene adds 1 gives the previous level. At position 1 the value
	/// -1 becomes levelCount-1, then levelCount after the increment, so it wraps to the last level.
	/// At position 2 it becomes 0, then 1.
	/// </summary>
	public void PrevButtonPressed() {
		if(!m_sceneLoading && !m_playerDead) {
			if(m_sceneLoaded)
				UnloadActiveScene();
			m_gameState = GameStates.Playing;
			m_levelIndex -= 2;
			if(m_levelIndex <= -1)
				m_levelIndex = levelCount + m_levelIndex;
			StartCoroutine(SetActiveScene());
			allowedSkipButton = true;
			allowedPrevButton = false ;
			m_succededLevelsToSkip = LEVELS_UNTIL_SKIP;
		}
	}

	public void PrevCreditsButtonPressed() {
		PauseButtonPressed(); 
	}

	public void FailedRewardCallBack() {}

	/// <summary>
	/// Starting at the stored index, each provider is tried at most once. The first with a loaded
	/// ad moves the index past itself and saves it, so the next ad starts with the following
	/// provider. Example with three providers: index 2 not loaded, index 0 loaded, saved index
	/// becomes 1. If none is loaded, the index is restored and nothing is shown.
	/// </summary>
	public void ShowRewardedAd() {
		int oldAdProviderIndex = m_adsProviderIndex;
		for(int i = 0; i < m_adProviders.Length; i++)
		{
			AdHelper adHelper = m_adProviders[m_adsProviderIndex];
			if(adHelper.IsRewardedLoaded()) 
			{
				m_adsProviderIndex++;
				m_adsProviderIndex  %=  m_adProviders.Length;
				WriteFileNumber(ADS_PROVIDER_INDEX_FILENAME, m_adsProviderIndex);
				adHelper.ShowRewardedAd(RewardedCallback, FailedRewardCallBack);
				m_gamesPlayedForInterstitial = 0;
				return;
			}
			m_adsProviderIndex++;
			m_adsProviderIndex %= m_adProviders.Length;
		}
		m_adsProviderIndex = oldAdProviderIndex;
	}

	/// <summary>
	/// The level order is saved before the ad is requested; the level and score snapshot feeds
	/// RewardedCallback's loaded-scene branch.
	/// </summary>
	public void ContinueGamePressed() {
		SaveOldLevels();
		ShowRewardedAd();
		m_continueLevel = m_levelIndex;
		m_continueScore = m_score;
	}

	public void NotThanksButtonPressed() {
		continueStateContinue = false;
		m_continueTime        = GAME_CONTINUE_UNDERSTANDABLE_TIME;
	}

	public float GetResumeTime() 
	{ 
		return m_resumeTime;
	}

	/// <summary>
	/// Rises from 0 to 1 as the window runs out; with 2.5 s of 5 left it gives 0.5.
	/// </summary>
	public float GetContinuePercentage()
	{
		return 1.0f - m_continueTime / GAME_CONTINUE_TIME;
	}

	/// <summary>
	/// Only meaningful after No Thanks; with the full 5 s left it gives 1 - 2.5 = -1.5.
	/// </summary>
	public float GetNoThanksPercentage()
	{
		return 1.0f - m_continueTime / GAME_CONTINUE_UNDERSTANDABLE_TIME;
	}

	public int GetScore()
	{
		return m_score;
	}

 
	public bool GetIsPlayerExplodedOrExploding() {
		return m_playerExploded || m_playerExploding;
	}

	public bool PlayerContactWithSun() {
		if(m_mainFirework != null) 
		{
			return m_mainFirework.InContactWithSun();
		}
		return false;
	}

	public int GetLevelIndex() {
		return m_levelIndex;
	}

	public static int GetHighscore() {
		return m_highscore;
	}

	public static int GetMaxBetweenScoreAndHighscore() {
		return Mathf.Max(GetHighscore(), m_score);
	}


	/// <summary>
	/// The skip counter stops at LEVELS_UNTIL_SKIP instead of growing without limit.
	/// </summary>
	public void IncrementScore() {
		m_score++;
		if(m_succededLevelsToSkip < LEVELS_UNTIL_SKIP)
			m_succededLevelsToSkip++;
		if(m_succededLevelsToSkip >= LEVELS_UNTIL_SKIP)
			allowedSkipButton = true;
		UpdateScoreText();
	}


	/// <summary>
	/// Uses the invariant culture so ReadFileNumber parses the same text on any device locale.
	/// </summary>
	public static void WriteFileNumber(string filename, int value) {
		string path = Application.persistentDataPath + filename;

		File.WriteAllText(path, value.ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Returns -1 when the file is missing or will not parse. Callers clamp it to 0, or for the ad
	/// index treat it as "pick at random".
	/// </summary>
	public static int ReadFileNumber(string filename) {
		int returnVal = 0;

		string path = Application.persistentDataPath + filename;

		if(!File.Exists(path)) {
			Debug.LogError ("File not found");
			return -1;
		}

		if(!int.TryParse(File.ReadAllText(path), NumberStyles.Integer, CultureInfo.InvariantCulture, out returnVal))
			return -1;

		return returnVal;
	}

	/// <summary>
	/// In Frozen no canvas matches, so all of them are hidden.
	/// </summary>
	void UpdateCanvasesByState() {
		if(gameCanvas != null)
			gameCanvas.gameObject.SetActive(m_gameState == GameStates.Playing);
		if(pausedCanvas != null)
			pausedCanvas.gameObject.SetActive(m_gameState == GameStates.Paused);
		if(resumeCanvas != null)
			resumeCanvas.gameObject.SetActive(m_gameState == GameStates.Resuming);
		if(continueCanvas != null)
			continueCanvas.gameObject.SetActive(m_gameState == GameStates.Continue);
		if(creditsCanvas != null)
			creditsCanvas.gameObject.SetActive(m_gameState == GameStates.Credits);
	}

	void UpdateScoreText() {
		if(scoreText != null) {
			scoreText.text = m_score.ToString();
		}
		if(pauseScoreText != null) {
			pauseScoreText.text = m_score.ToString();
		}
	}

	/// <summary>
	/// Every swap stays inside one interval. Random.Range with ints excludes its upper bound, so
	/// (13, 15) shuffles array slots 12 to 14. Slots up to 58 are touched, so the order needs at
	/// least 59 entries whenever this runs.
	/// </summary>
	void ShuffleIndices() {
		m_shuffleIntervals = new List<ShuffleInterval>();
		m_shuffleIntervals.Add(new ShuffleInterval(4, 5));
		m_shuffleIntervals.Add(new ShuffleInterval(13, 15));
		m_shuffleIntervals.Add(new ShuffleInterval(17, 18));
		m_shuffleIntervals.Add(new ShuffleInterval(22, 23));
		m_shuffleIntervals.Add(new ShuffleInterval(26, 27));
		m_shuffleIntervals.Add(new ShuffleInterval(37, 38));
		m_shuffleIntervals.Add(new ShuffleInterval(43, 45));
		m_shuffleIntervals.Add(new ShuffleInterval(47, 48));
        m_shuffleIntervals.Add(new ShuffleInterval(52, 54));
        m_shuffleIntervals.Add(new ShuffleInterval(55, 57));
        m_shuffleIntervals.Add(new ShuffleInterval(58, 59));

        // shuffling all the numbers, where it's supposed to be random 
        for (int i = 0; i < m_shuffleIntervals.Count; i++)
		{
			ShuffleInterval interval = m_shuffleIntervals[i];
			for(int k = interval.start - 1; k < interval.finish; k++) {
				int randomIndex = Random.Range(interval.start - 1, interval.finish);
				int temp        = m_levelIndices[k];
				m_levelIndices[k]      = m_levelIndices[randomIndex];
				m_levelIndices[randomIndex] = temp; 
			}
		}
	}

	/// <summary>
	/// Starts from the plain order 1..levelCount, so slot i holds level i+1 before any shuffle.
	/// </summary>
	void CreateLevelIndices() {
		m_levelIndices = new int[levelCount];
		for(int i = 0; i < levelCount; i++) {
			m_levelIndices[i] = i + 1;
		}
		if(testLevel == 0)
			ShuffleIndices();
	}

	/// <summary>
	/// The level order must exist before the load coroutine starts, because SetActiveScene reads it
	/// right away.
	/// </summary>
	void Start () {
		CreateLevelIndices();

		m_sceneLoaded = false;

		ReadHighScore();

		UpdateHighscoreLabel();

		StartCoroutine(SetActiveScene());
		InitializeAdProviders();

		m_gamesPlayedForInterstitial = Mathf.Max(ReadFileNumber(GAMES_PLAYED_FOR_AD_FILENAME), 0);
		m_adsProviderIndex = ReadFileNumber(ADS_PROVIDER_INDEX_FILENAME);
		if(m_adsProviderIndex == -1) 
			m_adsProviderIndex = Random.Range(0, m_adProviders.Length);

	}

	public GameElement InstantiateNewGameElement(GameElement prefab) {
		GameElement newElement = Instantiate(prefab);

		OnNewGameElement(newElement);

		return newElement;
	}

	public GameElement InstantiateNewGameElement(GameElement prefab, Vector3 position) {
		GameElement newElement = Instantiate(prefab);

		newElement.transform.position = position;

		OnNewGameElement(newElement);

		return newElement;
	}

	/// <summary>
	/// customFunction runs before OnNewGameElement wires the element, and its int result is
	/// ignored.
	/// </summary>
	public GameElement InstantiateNewGameElement(GameElement prefab, Vector3 position, System.Func<GameElement, int> customFunction) {
		GameElement newElement = Instantiate(prefab);

		newElement.transform.position = position;

		customFunction(newElement);

		OnNewGameElement(newElement);

		return newElement;
	}	

	/// <summary>
	/// Any element carrying a Firework becomes the main firework, so the last one set up wins.
	/// </summary>
	public void OnNewGameElement(GameElement gameElement) {
		Firework firework = gameElement.gameObject.GetComponent<Firework>();

		gameElement.gameCamera        = sceneCamera;
		gameElement.inputController   = inputController;
		gameElement.gameController    = this;

		if(firework != null) {
			m_mainFirework = firework;
			GameElement.gotFireworkInGame = true;
		}
		gameElement.OnElementSceneLoaded();
	}

	/// <summary>
	/// Parents are set up before children. A child without a GameElement ends the walk for its
	/// branch.
	/// </summary>
	void InitializeGameElementsTree(GameElement gameElement) {
		if(gameElement != null) {
			OnNewGameElement(gameElement); // firstly we're initializing it ( including all parents )
			for(int i = 0; i < gameElement.transform.childCount; i++) {
				Transform child = gameElement.transform.GetChild(i);
				GameElement childGameElement = child.gameObject.GetComponent<GameElement>();
				if(childGameElement != null) {
					InitializeGameElementsTree(childGameElement);
				}
			}
		}
	}

	void InitializeGameElementsProps() {
		GameObject[] rootObjects = m_activeScene.GetRootGameObjects();
		for(int i = 0; i < rootObjects.Length; i++) {
			GameElement gameElement = rootObjects[i].GetComponent<GameElement>();
			InitializeGameElementsTree(gameElement);
		}
	}

	/// <summary>
	/// GameScene is made active before the level is unloaded. The level name comes from the current
	/// position, so call this before the position changes, and only at position 1 or higher.
	/// </summary>
	private void UnloadActiveScene() {
		m_sceneLoaded = false;

		if(allowedPrevButton)
			allowedPrevButton = false;

		m_activeScene = SceneManager.GetSceneByName("GameScene");
		SceneManager.SetActiveScene (m_activeScene);
		string levelString = "Level" + m_levelIndices[m_levelIndex - 1];
		SceneManager.UnloadSceneAsync(levelString);
	}

	/// <summary>
	/// Wraps the position after incrementing: with levelCount 60, position 60 becomes 61, then (60
	/// % 60) + 1 = 1.
	/// </summary>
	private IEnumerator SetActiveScene() {
		GameElement.gotFireworkInGame  = false;
		
		m_levelIndex++; 

		m_levelIndex = (m_levelIndex - 1) % levelCount + 1;

		m_playerDead = false;
		m_sceneLoaded = false;
		m_allDead    = false;

		m_playerExploded = false;
		m_playerExploding = false;

		// While this is true, skip, prev and reward handling are blocked or deferred.
		m_sceneLoading    = true;

		if(testLevel != 0) {
			m_levelIndex = testLevel;
		}

		// reset bonuses
		ResetBonuses();




		string levelString = "Level" + m_levelIndices[m_levelIndex - 1];
		SceneManager.LoadScene(levelString, LoadSceneMode.Additive);

		// A scene loaded with SceneManager.LoadScene is only ready on the next frame, so the scene
		// lookup and element setup wait one frame.
		yield return null;

		m_activeScene = SceneManager.GetSceneByName(levelString);
		SceneManager.SetActiveScene (m_activeScene);

		InitializeGameElementsProps();

		m_sceneLoaded = true;
		m_sceneLoading    = false;
	}

	/// <summary>
	/// Hands the main firework to UFO and DamageCannon components every frame; inactive elements
	/// and their whole subtrees are skipped.
	/// </summary>
	void UpdateElementDataTree(GameElement gameElement) {
		if(gameElement.isActiveAndEnabled) {
			UFO ufo = gameElement.gameObject.GetComponent<UFO>();
			if(ufo != null && m_mainFirework != null) {
				ufo.SetMainFirework(m_mainFirework);
			}

			DamageCannon damageCannon = gameElement.gameObject.GetComponent<DamageCannon>();
			if(damageCannon!=null && m_mainFirework!= null) {
				damageCannon.playerFirework = m_mainFirework;
			}

			for(int i = 0; i < gameElement.transform.childCount; i++) {
				GameElement childGameElement = gameElement.transform.GetChild(i).gameObject.GetComponent<GameElement>();
				if(childGameElement != null) {
					// we are updating it firstly and then all it's childs!
					UpdateElementDataTree(childGameElement);
				}
			}
		}
	}

	void UpdateElementsData() {
		GameObject[] rootObjects = m_activeScene.GetRootGameObjects();
		for(int i = 0; i < rootObjects.Length; i++) {
			GameElement gameElement = rootObjects[i].GetComponent<GameElement>();
			if(gameElement != null) {
				UpdateElementDataTree(gameElement);
			}
		}
	}


	/// <summary>
	/// Counts down in unscaled time, so slow motion does not stretch its own length.
	/// </summary>
	void UpdateBonuses() {
		for(int i = 0; i < (int)GameBonuses.Last; i++) {
			m_bonusStates[i].time -= Time.unscaledDeltaTime;

			if(m_bonusStates[i].time <= 0.0f) {
				m_bonusStates[i].time   = 0.0f;
				m_bonusStates[i].active = false;
			}
		}
		if(m_bonusStates[(int)GameBonuses.Slow].active) {
			Time.timeScale -= Time.unscaledDeltaTime * SLOW_MULTIPLIER;
			if(Time.timeScale <= SLOW_GAME_SPEED)
				Time.timeScale = SLOW_GAME_SPEED;
		}
		else{
			Time.timeScale += Time.unscaledDeltaTime * SLOW_MULTIPLIER;
			if(Time.timeScale >= 1.0f)
				Time.timeScale = 1.0f;
		}
	}

	/// <summary>
	/// Once the firework is dying or dead, every active element that is not yet dying or dead is
	/// told to Die. Elements visited before the firework are caught on the next frame. Any element
	/// that is not Dead clears m_allDead.
	/// </summary>
	void UpdateElementDeath(GameElement gameElement) {
		if(gameElement.isActiveAndEnabled) {
			Firework firework = gameElement.gameObject.GetComponent<Firework>();
			if(firework != null) {
				if(firework.elementState == GameElement.GameElementStates.Dying ||
					firework.elementState == GameElement.GameElementStates.Dead) {
					m_playerDead = true;
					m_playerExploded = firework.Expolded();
				}
				m_playerExploding = firework.Expolded();
			}

			if(gameElement.elementState != GameElement.GameElementStates.Dead &&
				gameElement.elementState != GameElement.GameElementStates.Dying && m_playerDead )
				gameElement.Die();

			if(gameElement.elementState != GameElement.GameElementStates.Dead)
				m_allDead = false;

			for(int i = 0; i < gameElement.transform.childCount; i++) {
				GameElement childGameElement = gameElement.transform.GetChild(i).gameObject.GetComponent<GameElement>();
				if(childGameElement != null) {
					// we are updating it firstly and then all it's childs!
					UpdateElementDeath(childGameElement);
				}
			}
		}
	}

	void UpdateHighscoreLabel() {
		if(highscoreText != null) {
			highscoreText.text = m_highscore.ToString();
		}
	}

	/// <summary>
	/// A missing or unreadable file gives -1, which is clamped to 0.
	/// </summary>
	void ReadHighScore() {
		m_highscore = Mathf.Max(ReadFileNumber(BEST_SCORE_FILENAME), 0);
	}

	void SaveHighscore() {
		WriteFileNumber(BEST_SCORE_FILENAME, m_highscore);
	}

	/// <summary>
	/// Uses the same rotation as ShowRewardedAd. If nothing is shown, the counter is not reset, so
	/// the next EndGame tries again.
	/// </summary>
	void ShowInterstitialAds() {
		if(m_gamesPlayedForInterstitial >= GAMES_TO_PLAY_UNTIL_AD) {
			int oldAdsProviderIndex = m_adsProviderIndex;
			for(int i = 0; i < m_adProviders.Length; i++) {
				AdHelper adHelper = m_adProviders[m_adsProviderIndex];
				if(adHelper.IsInterstitialLoaded()) {
					m_adsProviderIndex ++;
					m_adsProviderIndex %= m_adProviders.Length;
					WriteFileNumber(ADS_PROVIDER_INDEX_FILENAME, m_adsProviderIndex);
					adHelper.ShowInterstitialAd();
					m_gamesPlayedForInterstitial = 0;
					return;
				}
				else {
					m_adsProviderIndex++;
					m_adsProviderIndex %= m_adProviders.Length;
				}
			}
			m_adsProviderIndex = oldAdsProviderIndex;
		}
	}

	/// <summary>
	/// The highscore is saved before Replay resets the score to 0. The games-played count is saved
	/// after Replay.
	/// </summary>
	void EndGame() {
		allowedPrevButton = false;
		allowedSkipButton = false;
		m_succededLevelsToSkip = 0;
		m_gamesPlayedForInterstitial++;

		ShowInterstitialAds();

		m_highscore = Mathf.Max(m_highscore, m_score);
		SaveHighscore();
		UpdateHighscoreLabel();

		Replay();
		WriteFileNumber(GAMES_PLAYED_FOR_AD_FILENAME, m_gamesPlayedForInterstitial);
	}

	/// <summary>
	/// A continue is offered only if this run has not used one, some provider has a rewarded ad
	/// ready, and the player is not at position 1. Otherwise the run ends.
	/// </summary>
	void ChangeLevel() {
		UnloadActiveScene();
		if(m_playerExploded || testLevel != 0) {
			StartCoroutine(SetActiveScene());
		}
		else {
			// ContinueGame

			bool anyLoaded = false;

			foreach(AdHelper adHelper in m_adProviders) {
				anyLoaded = anyLoaded || adHelper.IsRewardedLoaded();
			}

			if(m_canContinueGame && anyLoaded && m_levelIndex != 1) {
				m_continueTime    = GAME_CONTINUE_TIME;
				m_gameState = GameStates.Continue;
				continueStateContinue = true;
				if(SFXController.GetInstance() != null)
					SFXController.GetInstance().PlayContinue();
			}
			else {
				EndGame();
			}
		}
	}

	/// <summary>
	/// The updated flag stops a level with no root GameElement from counting as all dead and
	/// changing level straight away.
	/// </summary>
	void UpdateLevelElementsDeath() {
		bool  updated = false;
		m_allDead = true;
		GameObject[] rootObjects = m_activeScene.GetRootGameObjects();
		for(int i = 0; i < rootObjects.Length; i++) {
			GameElement gameElement = rootObjects[i].GetComponent<GameElement>();
			if(gameElement != null) {
				updated = true;
				UpdateElementDeath(gameElement);
			}
		}
		if(updated && m_allDead) {
			ChangeLevel();
		}
	}

	/// <summary>
	/// States without a case leave the post-processing as it was.
	/// </summary>
	void UpdatePostProcessingStates() {
		CameraPostProcessingEffects camPostEffects = sceneCamera.GetComponent<CameraPostProcessingEffects>();

		if(camPostEffects != null)
		{
			switch(m_gameState)
			{
				case GameStates.Playing:
					camPostEffects.InGamePostProcessing();
				break;
				case GameStates.Paused:
					camPostEffects.PausePostProcesing();
				break;
				case GameStates.Resuming:
					camPostEffects.ResumingPostProcessing(m_resumeTime / GAME_RESUME_TIME);
				break;
			}
		}
	}

	void UpdateGameStates() {
		// Update forces Time.timeScale to 1 outside Playing, so this countdown runs at normal
		// speed.
		if(m_gameState == GameStates.Resuming) { 
			m_resumeTime -= Time.deltaTime * RESUME_TIME_DECREASE_MULTIPLIER;
			if(m_resumeTime <= 0.0f) {
				m_resumeTime = GAME_RESUME_TIME;
				m_gameState  = GameStates.Playing;
			}
		}
		
		// Running out the continue window ends the run just like declining it.
		if(m_gameState == GameStates.Continue) {
			m_continueTime -= Time.deltaTime;
			if(m_continueTime <= 0.0f) {
				m_continueTime = GAME_CONTINUE_TIME;
				m_gameState = GameStates.Playing;
				EndGame();
			}
		}


		UpdatePostProcessingStates();

		UpdateCanvasesByState();
	}


	void InitializeAdProviders() {
		foreach(AdHelper adProvider in m_adProviders) {
			adProvider.gameController = this;
			adProvider.InitializeAdService();
		}
	}

	/// <summary>
	/// Providers are polled before the deferred reward is retried.
	/// </summary>
	void UpdateAds() {
		foreach(AdHelper adHelper in m_adProviders)
			adHelper.UpdateAds();

		if(m_rewardTask)
			RewardedCallback();
	}

	/// <summary>
	/// In Continue, Back works only once: the first press acts like No Thanks and later presses do
	/// nothing. While the player explodes, Back cannot pause.
	/// </summary>
	void UpdateBackButtonActions() {
		if(inputController.GetBackButtonDown()) {
			switch(m_gameState)
			{
				case GameStates.Continue:  if(continueStateContinue) NotThanksButtonPressed(); break;
				case GameStates.Paused:    PauseContinue();       break; 
				case GameStates.Resuming:  PauseButtonPressed();  break;
				case GameStates.Playing:   if(!GetIsPlayerExplodedOrExploding()) PauseButtonPressed();  break;
				case GameStates.Credits:   PrevCreditsButtonPressed(); break;
			}
		}
	}

	/// <summary>
	/// Only Playing and Resuming switch to Paused when the app is backgrounded.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if(pauseStatus)
		{
			switch(m_gameState) {
				case GameStates.Resuming:  PauseButtonPressed();  break;
				case GameStates.Playing:   PauseButtonPressed();  break;
			}

		}
	}

	/// <summary>
	/// Level elements are touched only after SetActiveScene sets m_sceneLoaded, and Time.timeScale
	/// is held at 1 outside Playing so the bonus slow-down never reaches menus.
	/// </summary>
	void Update () {
		UpdateBackButtonActions();
		UpdateGameStates();
		UpdateAds();

		if(m_sceneLoaded) {
			UpdateElementsData();
			if(m_gameState == GameStates.Playing)
				UpdateBonuses();
			else
				 Time.timeScale = 1.0f;

			UpdateLevelElementsDeath();
		}
	}
}
