// Stand-in for the game: the trigger, player and network manager that the patches read and write. Bodies
// are empty but for the game's rule that the patches lift: a two-handed item blocks a ladder.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class InteractTrigger : MonoBehaviour
{
    public bool isLadder;
    public bool twoHandedItemAllowed;
    public bool oneHandedItemAllowed;
    public bool specialCharacterAnimation;
    public Transform? bottomOfLadderPosition;
    public Transform? topOfLadderPosition;
    public Sprite? hoverIcon;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEnable() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDisable() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDestroy() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }

    /// <summary>Refuses a player holding a two-handed item unless this trigger allows it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Interact(Transform playerTransform)
    {
        var player = playerTransform.GetComponent<GameNetcodeStuff.PlayerControllerB>()!;
        if (player.twoHanded && !twoHandedItemAllowed)
            return;
        if (isLadder)
            player.isClimbingLadder = true;
    }
}

public class GameNetworkManager
{
    public static GameNetworkManager? Instance;
    public GameNetcodeStuff.PlayerControllerB? localPlayerController;
}

public class PlayerActions
{
    public readonly MovementActions Movement = new MovementActions();

    public class MovementActions
    {
        public readonly InputAction Jump = new InputAction();
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public bool isPlayerDead;
        public bool inSpecialMenu;
        public bool inTerminalMenu;
        public bool isClimbingLadder;
        public bool twoHanded;
        public bool isFallingFromJump;
        public bool isFallingNoJump;
        public float fallValue;
        public float fallValueUncapped;
        public Vector2 moveInputVector;
        public PlayerActions? playerActions;
        public CharacterController thisController = null!;
        public Camera? gameplayCamera;
        public InteractTrigger? hoveringOverTrigger;
        public TextMeshProUGUI? cursorTip;
        public Image? cursorIcon;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update() { }

        /// <summary>Shows "[Hands full]" and hides the icon when the hovered trigger refuses a two-handed item.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetHoverTipAndCurrentInteractTrigger()
        {
            if (hoveringOverTrigger != null && twoHanded && !hoveringOverTrigger.twoHandedItemAllowed)
            {
                cursorTip!.text = "[Hands full]";
                cursorIcon!.enabled = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Interact_performed() => hoveringOverTrigger?.Interact(transform);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClickHoldInteraction() { }
    }
}
