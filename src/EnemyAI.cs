/*
 * Drives one enemy through a graph of EnemyStateNode states: the current node runs each frame
 * while this component handles damage reactions, its own death and the player's death. Start
 * enters graph.nodes[0], and TransitionTo calls OnExit on the old node and OnEnter on the new one.
 * StartDamageReaction saves the current node, plays a non-looping DAMAGE animation and pauses node
 * updates until that track entry completes, then resumes the saved node. OnDeath switches to
 * deathStartNode, after which Update only ticks that node. Nodes call back into PlayAnimation,
 * MoveTowards, FaceTo and the range check.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Spine.Unity;
using Spine;
using UnityEngine.UI;

public class EnemyAI : MonoBehaviour
{
    [Header("死亡演出開始ノード (Inspector で指定)")]
    public EnemyStateNode deathStartNode;

    [Header("エネミーのノード (Inspector で指定)")]
    public EnemyStateGraph graph;

    [Range(0.1f, 10f)]
    [Header("移動設定")]
    public float moveSpeed = 2f;

    public bool hasReachedTarget = false;


    private Rigidbody2D rb;

    [Header("ダメージリアクション設定")]
    [Tooltip("ダメージ後の無敵時間（秒）")]
    public float invincibilityDuration = 0.4f;  // 無敵時間調整用パラメータ

    /// <summary>
    /// Set by StartDamageReaction; cleared in Update once track 0 completes, or by OnDeath.
    /// </summary>
    public bool isDamaged = false;
    [HideInInspector] public bool isInNormalAttack = false;
    [HideInInspector] public bool isDead = false;
    /// <summary>
    /// Blocks new damage reactions; the timer coroutine clears it after invincibilityDuration.
    /// </summary>
    [HideInInspector] public bool isInvincible = false;

    private EnemyStateNode currentNode;
    /// <summary>
    /// Node saved when a damage reaction starts, so it can be re-entered when the reaction ends.
    /// </summary>
    private EnemyStateNode resumeNode;


    public Transform player;
    public SkeletonAnimation skeletonAnimation;

    public GameObject hpBarUIPrefab;              // Inspectorでセット
    private GameObject hpBarInstance; // ★ インスタンス参照

    private CharacterAudioDirector audioDirector;

    private void Awake()
    {
        audioDirector = GetComponent<CharacterAudioDirector>();
    }

    private bool isPlayerDead = false;

    void Start()
    {
        if (hpBarUIPrefab != null)
        {
            // The bar is created 2.5 units above the enemy as a separate root object. The prefab
            // must carry an EnemyHPUI, and a camera tagged MainCamera must exist, or the lines
            // below throw.
            hpBarInstance = Instantiate(hpBarUIPrefab, transform.position + new Vector3(0f, 2.5f, 0f), Quaternion.identity);

            hpBarInstance.transform.SetParent(null);
            EnemyHPUI hpUi = hpBarInstance.GetComponent<EnemyHPUI>();
            hpUi.enemyStats = GetComponent<EnemyStats>();
            hpUi.lookTarget = Camera.main.transform;
        }

        rb = GetComponent<Rigidbody2D>();

        if (skeletonAnimation == null)
        {
            skeletonAnimation = GetComponent<SkeletonAnimation>();
        }

        // ★ 最初のノードから開始
        currentNode = graph.nodes[0] as EnemyStateNode;
        // The graph needs at least one node. If the first node is not an EnemyStateNode,
        // currentNode stays null and no node ever runs.
        currentNode?.OnEnter(this);
    }

    void Update()
    {
        // A timeScale of zero is treated as paused, and nothing is updated.
        if (Time.timeScale == 0f) return;
        if (isPlayerDead) return;

        // ★ 死亡中フラグが立っている場合は、死亡ステートのみ更新
        if (isDead)
        {
            // Once dead, damage checks are skipped, so nothing can interrupt the death nodes.
            currentNode?.OnUpdate(this);
            return;
        }

        // --- Damage中はDAMAGEアニメーション完了まで処理停止 ---
        var currentEntry = skeletonAnimation.AnimationState.GetCurrent(0);

        // ① ダメージリアクション中
        if (isDamaged)
        {
            // Completion of the non-looping DAMAGE entry is what ends the reaction.
            if (currentEntry != null && currentEntry.IsComplete)
            {
                isDamaged = false;

                // ★ resumeNode があればそのノードへ戻す
                if (resumeNode != null)
                {
                    // If resumeNode is still the current node, this runs its OnExit and OnEnter
                    // again, so it restarts from entry.
                    TransitionTo(resumeNode);
                    resumeNode = null;
                }
                else
                {
                    PlayAnimation("IDLE", true);
                }
            }

            return;
        }

        // ② DAMAGEアニメ再生中でも飛ばす
        if (currentEntry != null &&
            currentEntry.Animation.Name == "DAMAGE" &&
            !currentEntry.IsComplete)
        {
            // This covers a DAMAGE animation that is still playing while isDamaged is already
            // false.
            return;
        }

        // --- ★ 通常のステート更新 ---
        currentNode?.OnUpdate(this);



    }

    public void TransitionTo(EnemyStateNode next)
    {
        if (next == null) return;
        currentNode?.OnExit(this);
        currentNode = next;
        currentNode?.OnEnter(this);
    }

    public void PlayAnimation(string animName, bool loop = true)
    {
        if (skeletonAnimation == null) return;

        // Damageアニメ中は IDLE や他のアニメで上書きしない
        var currentEntry = skeletonAnimation.AnimationState.GetCurrent(0);
        // During a reaction, only DAMAGE may replace track 0.
        if (isDamaged && animName != "DAMAGE") return;

        // Nodes may call this every frame, so a same-named clip is not restarted; a finished
        // non-looping clip of that name is not replayed either.
        if (currentEntry != null &&
            currentEntry.Animation != null &&
            currentEntry.Animation.Name == animName)
            return;

        skeletonAnimation.AnimationState
            .SetAnimation(trackIndex: 0, animationName: animName, loop: loop);
        // Audio is told only when a new animation actually starts.
        audioDirector?.AnimationStarted(animName);
    }


    public void MoveTowards(Vector3 targetPos)
    {
        if (rb == null) return;
        Vector2 dir = ((Vector2)targetPos - (Vector2)transform.position).normalized;
        // Only x is driven, and y keeps gravity. The direction is normalized in 2D, so for an
        // offset of (3,4) the x speed is 0.6 × 2 = 1.2.
        rb.velocity   = new Vector2(dir.x * moveSpeed, rb.velocity.y);
    }

    public bool IsAnimationPlaying()
    {
        if (skeletonAnimation == null || skeletonAnimation.AnimationState == null)
            return false;

        var trackEntry = skeletonAnimation.AnimationState.GetCurrent(0);
        return trackEntry != null && !trackEntry.IsComplete;
    }

    public bool IsPlayerInRange(float range)
    {
        // player must be assigned, or this throws.
        return Vector2.Distance(transform.position, player.position) < range;
    }

    public void FaceTo(Vector3 target)
    {
        float dirX = target.x - transform.position.x;
        // Targets within 0.01 horizontally leave facing unchanged, which avoids jitter.
        if (Mathf.Abs(dirX) < 0.01f) return;

        // The sign is negated, so a positive localScale.x is treated as facing left. A target to
        // the right gives -1.
        float sign = Mathf.Sign(dirX) * -1f;
        if (Mathf.Sign(transform.localScale.x) != sign)
        {
            Vector3 scale = transform.localScale;
            scale.x = Mathf.Abs(scale.x) * sign;
            transform.localScale = scale;
        }
    }

    void OnDrawGizmos()
    {
        if (player == null) return;

        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, player.position);
        Gizmos.DrawSphere(transform.position, 0.2f); // 自分の位置
        Gizmos.DrawSphere(player.position, 0.2f);    // プレイヤーの位置

    }

    public void StartDamageReaction()
    {
        // すでにダメージリアクション中なら無視
        if (isInvincible) return;

        // ダメージリアクション開始
        isDamaged = true;
        // Set before the coroutines start, so repeated hits within the window are ignored.
        isInvincible = true;

        // ★ 現在のノードを退避しておく（ダメージ終了後に戻す）
        resumeNode = currentNode;


        // ダメージアニメーション再生（ループしない）
        PlayAnimation("DAMAGE", loop: false);

        // 点滅演出を開始（CameraEffectManager 使ってもOK）
        StartCoroutine(FlashWhiteCoroutine());

        // ★ invincibilityDuration 秒後に無敵終了させるためのコルーチン
        StartCoroutine(EndInvincibilityAfterSeconds(invincibilityDuration));
    }

    IEnumerator EndInvincibilityAfterSeconds(float seconds)
    {
        // WaitForSeconds uses scaled time, so slow motion stretches the window.
        yield return new WaitForSeconds(seconds);
        isInvincible = false;
        Debug.Log("[EnemyAI] 無敵解除！");
    }

    IEnumerator FlashWhiteCoroutine()
    {
        float duration = 0.5f;  // 点滅持続時間（ダメージ無敵時間と揃えると良い）
        float interval = 0.1f;  // 点滅間隔（細かいほどチカチカする）
        float timer = 0f;

        MeshRenderer renderer = skeletonAnimation.GetComponent<MeshRenderer>();
        if (renderer == null) yield break;

        // Each pass hides and then shows the renderer for half the interval. With 0.5 and 0.1,
        // that makes five blinks.
        while (timer < duration)
        {
            renderer.enabled = false; // 見えなくする
            yield return new WaitForSeconds(interval / 2);
            renderer.enabled = true;  // 見えるようにする
            yield return new WaitForSeconds(interval / 2);
            timer += interval;
        }

        renderer.enabled = true; // 最後に必ず表示しておく
    }

    public void OnDeath()
    {
        if (isDead) return;           // すでに死亡済みなら何もしない

        isDead = true;
        isDamaged = false;   // Damage中でも上書きする
        isInvincible = true; // 死亡中は無敵
        // This also stops the invincibility timer, so isInvincible stays true after death.
        StopAllCoroutines();          // スタン点滅などを止める

        // 点滅を止めて確実に可視化
        MeshRenderer renderer = skeletonAnimation.GetComponent<MeshRenderer>();
        if (renderer != null) renderer.enabled = true;

        // ① 現在ノードを終了（包囲列解除など）
        currentNode?.OnExit(this);

        // ② 死亡演出ノードへ遷移
        if (deathStartNode != null)
        {
            currentNode = deathStartNode;
            // OnEnter is called directly, because the old node was already exited above.
            currentNode.OnEnter(this);
        }
        else
        {
            Debug.LogWarning("[EnemyAI] deathStartNode が未設定 ➔ 直接 LOSE 再生");
            PlayAnimation("LOSE", false);
        }
    }

    private void OnEnable()
    {
        // Paired with OnDisable, so a disabled enemy receives no static event.
        PlayerStats.OnPlayerDeath += OnPlayerDied;
    }

    private void OnDisable()
    {
        PlayerStats.OnPlayerDeath -= OnPlayerDied;
    }

    private void OnPlayerDied()
    {
        isPlayerDead = true;
        // Update returns early on isPlayerDead before currentNode is used, and this class never
        // clears that flag.
        currentNode = null;
        PlayAnimation("IDLE");
    }
}
