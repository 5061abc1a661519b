/*
 * Drives the score, tutorial and revive panels for the "flip" game, level 1. Start seeds the best
 * score from stored level stars and shows the remotely set revive price, and SetScore keeps both
 * score labels in step. Revive charges that price, or opens the shop if coins fall short, while
 * SkipRevive charges nothing. Both record the score, save progress and lock input, then reload the
 * additive "Game" scene behind a fade. Only Revive hands the score on through
 * FlipFlow.reviveScore.
 */
using Five;
using Albeza;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Water.Items;

namespace Water.Flows.Views
{
  public class FlipFlowView : BaseFlowView
  {
    public SecureInt currentScore;
    public int bestScore;
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI bestScoreText;
    public RectTransform tutorial;
    public RectTransform panelRevive;
    public TextMeshProUGUI panelReviveText;
    void Start()
    {
      bestScore = Singleton<AppController>.Instance.GetLevelStars("flip", 1);
      bestScoreText.text = bestScore.ToString();

      // Runs after bestScore is loaded, so SetScore compares against the stored best.
      SetScore(currentScore);

      panelReviveText.text = RemoteVars.Get<int>("game", "flip_revive").ToString();

      tutorial.gameObject.SetActive(true);
      panelRevive.gameObject.SetActive(false);
    }

    public void SetScore(SecureInt score)
    {
      scoreText.text = score.ToString();

      // The best rises only when beaten; for example, a best of 12 and a score of 15 show 15 in
      // both labels.
      if (bestScore < score.Value)
      {
        bestScore = score.Value;
        bestScoreText.text = bestScore.ToString();
      }

      currentScore = score;
    }

    public void HideTutorial()
    {
      tutorial.gameObject.SetActive(false);
    }

    public void ShowRevive()
    {
      panelRevive.gameObject.SetActive(true);
    }

    public void Revive()
    {
      var price = RemoteVars.Get<int>("game", "flip_revive");

      if (Singleton<AppController>.Instance.Coins >= price)
      {
        // A negative amount deducts the price.
        Singleton<AppController>.Instance.AddCoins(-price, "revive_dont_drop");
        Singleton<AppController>.Instance.CompleteLevel("flip", 1, currentScore.Value, 0f);
        Singleton<AlbezaController>.Instance.SaveProgress();
        Singleton<AlbezaController>.Instance.DisableInput();

        // Input stays disabled until this fade callback re-enables it.
        PanelFade.Show(() =>
        {
          PanelFade.Hide(null);
          Singleton<AlbezaController>.Instance.EnableInput();
          Pipe.ClearWaters();
          FlipFlow.reviveScore = currentScore;
          SceneManager.UnloadSceneAsync("Game");
          GameController.SetGameInfo("flip", 1);
          SceneManager.LoadScene("Game", LoadSceneMode.Additive);
        });
      }
      else
      {
        Singleton<AppController>.Instance.OpenShop();
      }
    }

    public void SkipRevive()
    {
      Singleton<AppController>.Instance.CompleteLevel("flip", 1, currentScore.Value, 0f);
      Singleton<AlbezaController>.Instance.SaveProgress();
      Singleton<AlbezaController>.Instance.DisableInput();

      PanelFade.Show(() =>
      {
        Singleton<AlbezaController>.Instance.EnableInput();
        Pipe.ClearWaters();
        SceneManager.UnloadSceneAsync("Game");
        GameController.SetGameInfo("flip", 1);
        SceneManager.LoadScene("Game", LoadSceneMode.Additive);
      });
    }
  }
}
