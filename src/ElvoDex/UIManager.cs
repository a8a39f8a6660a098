/*
 * Keeps one static game state that every instance shares. Other code changes that state through
 * two static delegates, which an awake UIManager subscribes to. The changes are then announced
 * through two more delegates: level completion passes its value on to onLevelCompleteSet, and the
 * next-level button sets the state back to Game before it raises onNextLevelButtonPressed.
 */
using UnityEngine;

namespace ElvoDex
{
    // Holds the game state, game from when it wakes.
    public class UIManager : MonoBehaviour
    {
        public enum GameState { Game, LevelComplete, Gameover }
        /// <summary>
        /// This field is static, so IsGame answers even when no UIManager is alive, and the field
        /// keeps its last value after the instance is destroyed.
        /// </summary>
        private static GameState gameState;

        public delegate void SetGameoverDelegate();
        public static SetGameoverDelegate setGameoverDelegate;
        public delegate void SetLevelCompleteDelegate(int value);
        public static SetLevelCompleteDelegate setLevelCompleteDelegate;

        public delegate void OnLevelCompleteSet(int value);
        public static OnLevelCompleteSet onLevelCompleteSet;
        public delegate void OnNextLevelButtonPressed();
        public static OnNextLevelButtonPressed onNextLevelButtonPressed;

        private void Awake()
        {
            gameState = GameState.Game;
            // Subscribing in Awake makes the two delegates usable as soon as the component is
            // added, before any frame has run.
            setGameoverDelegate += SetGameover;
            setLevelCompleteDelegate += SetLevelComplete;
        }

        private void OnDestroy()
        {
            setGameoverDelegate -= SetGameover;
            setLevelCompleteDelegate -= SetLevelComplete;
        }

        public static bool IsGame()
        {
            return gameState == GameState.Game;
        }

        private void SetGameover()
        {
            gameState = GameState.Gameover;
        }

        private void SetLevelComplete(int value)
        {
            gameState = GameState.LevelComplete;
            onLevelCompleteSet?.Invoke(value);
        }

        public void NextLevelButtonPressed()
        {
            gameState = GameState.Game;
            onNextLevelButtonPressed?.Invoke();
        }
    }
}
