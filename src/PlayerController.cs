/*
 * Drives a Spine-animated 2D player. Update reads keys and the mouse each frame to move, flip,
 * jump, attack and fire the selected skill. A set of boolean state flags decides which animation
 * SetAnimation puts on Spine track 0. Spine callbacks feed back into those flags: a finished
 * animation clears the attack flag and returns to WALK or IDLE, and an "Attack_Hit" event sets a
 * one-shot trigger that SpineHitboxChecker reads through ConsumeAttackTrigger. Landing on Ground
 * ends a jump, LateUpdate restarts a stalled track, and PlayerStats calls in for the damage and
 * death reactions.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Horizontal velocity in units per second; Update multiplies it by moveX, which is -1, 0 or 1.
    /// </summary>
    public float speed = 5f;
    /// <summary>
    /// Applied as an impulse, so the jump height also depends on the body's mass.
    /// </summary>
    public float jumpForce = 12f;

    /// <summary>
    /// The A key dispatches on this value; with None, pressing A does nothing.
    /// </summary>
    public enum SkillType { None, Dash, Recovery }

    /// <summary>
    /// Start overwrites the Inspector value when PlayerPrefs holds a non-empty "CurrentSkill"
    /// string.
    /// </summary>
    public SkillType currentSkill;

    private Rigidbody2D rb;
    private SkeletonAnimation skeletonAnimation;
    private bool facingRight = true;
    private bool isJumping = false;
    private bool isAttacking = false;
    private bool isDamaged = false;
    /// <summary>
    /// Set by the Spine event and cleared only by ConsumeAttackTrigger, so it stays true across
    /// frames until it is read.
    /// </summary>
    private bool attackHitTrigger = false;
    /// <summary>
    /// Set only by PlayLoseAnimation and never cleared here; it stops Update, SetAnimation, the
    /// completion callback and the stall check.
    /// </summary>
    private bool isDead = false;
    private bool isRecovering = false;

    // ---------- ダッシュ専用パラメータ ----------
    [System.Serializable]   // ← Inspector に項目を出したいなら yes
    public struct DashSkillSettings
    {
        [Header("Dash   ‣ Distance / Duration / Cooldown")]
        public float distance;     // 突進距離  (例 : 6 m)
        /// <summary>
        /// Dash speed is distance divided by this value, e.g. 6 / 0.25 = 24 units per second. It is
        /// also the fallback length of the dash-attack window when the skeleton has no DASH
        /// animation.
        /// </summary>
        public float duration;     // 所要時間  (例 : 0.25 s)
        /// <summary>
        /// Added to Time.time when the dash starts, so the cooldown runs from the start of the
        /// dash, not from its end.
        /// </summary>
        public float cooldown;     // 再使用秒  (例 : 8 s)
    }
    [Header("Skill Settings")]
    public DashSkillSettings dash;


    // ---------- リカバリ専用パラメータ ----------
    [System.Serializable]
    public struct RecoverySkillSettings
    {
        [Header("Recovery ‣ Heal Amount / Cooldown")]
        public float healAmount;   // 回復量   (例 : 20 HP)
        /// <summary>
        /// Length of the movement and jump lock after a heal; zero or less falls back to the
        /// RECOVERY animation length, or to 1 second.
        /// </summary>
        public float duration;
        public float cooldown;     // 再使用秒 (例 : 20 s)
    }
    public RecoverySkillSettings recovery;

    public LayerMask enemyLayer;            // 敵レイヤー
    private bool isDashing = false;
    private Collider2D playerCollider;
    private Coroutine dashRoutine;
    /// <summary>
    /// Used only to log a line when the time scale, dash state or skill changes; the -1 start value
    /// makes the first frame always log.
    /// </summary>
    private float lastTimeScale = -1f;
    private bool lastIsDashing = false;
    private SkillType lastSkill = SkillType.None;

    /// <summary>
    /// Absolute Time.time values, so 0 means each skill is usable from the first frame.
    /// </summary>
    private float nextDashTime = 0f;   // ダッシュ再使用可能時刻
    private float nextRecoveryTime = 0f;   // リカバリ再使用可能時刻


    private CharacterAudioDirector audioDirector;

      /// <summary>
      /// The audio director is optional; SetAnimation calls it through ?. and skips it when absent.
      /// </summary>
      private void Awake()
    {
        // 同じ GameObject に付いているスクリプトを取ってくる
        audioDirector = GetComponent<CharacterAudioDirector>();
    }

    void Start()
    {
        playerCollider = GetComponent<Collider2D>();

        // Update uses rb without a null check, so this object needs a Rigidbody2D.
        rb = GetComponent<Rigidbody2D>();
        skeletonAnimation = GetComponent<SkeletonAnimation>();

        // PlayerPrefs から前回のスキルを取得し適用
        string savedSkill = PlayerPrefs.GetString("CurrentSkill", "");
        // An empty or missing preference leaves the skill chosen in the Inspector.
        if (!string.IsNullOrEmpty(savedSkill))
        {
            SetCurrentSkill(savedSkill);
            Debug.Log($"[PlayerController] 保存されたスキルを復元: {currentSkill}");
        }

        if (skeletonAnimation != null)
        {
            // Unsubscribing first keeps OnAnimationComplete from being attached twice to the same
            // AnimationState.
            skeletonAnimation.state.Complete -= OnAnimationComplete;
            skeletonAnimation.state.Complete += OnAnimationComplete;

            // Spine user events keyed in the animations arrive here; only "Attack_Hit" is acted
            // on.
            skeletonAnimation.AnimationState.Event += OnSpineEvent;
        }
        else
        {
            Debug.LogError("SkeletonAnimation コンポーネントが見つかりません！", gameObject);
        }
    }

    void Update()
    {
        // 死亡中は何もさせない
        if (isDead) return;
        // With a time scale of zero, every input is ignored, including attack and skill keys.
        if (Time.timeScale == 0f) return;

        float moveX = 0f;
        // During a dash or recovery the horizontal velocity is not written here, so the dash
        // coroutine's velocity is not overwritten.
        if (!isDashing && !isRecovering)
        {
            // If D and S are both held, S wins: it is checked second and overwrites moveX, and
            // both flips happen in the same frame, leaving the player facing left.
            if (Input.GetKey(KeyCode.D)) { moveX = 1f; if (!facingRight) Flip(); }
            if (Input.GetKey(KeyCode.S)) { moveX = -1f; if (facingRight) Flip(); }
            // With no key held, moveX stays 0 and horizontal motion stops at once, while the
            // vertical velocity is kept.
            rb.velocity = new Vector2(moveX * speed, rb.velocity.y);
        }

        if (Time.timeScale != lastTimeScale ||
            isDashing != lastIsDashing ||
            currentSkill != lastSkill)
        {
            Debug.Log($"[Update] TimeScale:{Time.timeScale} | IsDashing:{isDashing} | Skill:{currentSkill}");
            lastTimeScale = Time.timeScale;
            lastIsDashing = isDashing;
            lastSkill = currentSkill;
        }

        // Keeps the body awake, so it is simulated on every physics step even when it is at rest.
        if (rb.IsSleeping()) rb.WakeUp();

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetMouseButtonDown(0))
        {
            // Inside the window, the attack keeps the dash running and plays DASH_ATTACK1.
            // Example: a 0.5 s DASH started at t=10 gives a window end of 10.7, so pressing at
            // 10.4 while still dashing gives the dash attack.
            bool isRapidAttackWindow = isDashing && Time.time <= dashAttackWindowEnd;

            if (!isRapidAttackWindow)
            {
                // InterruptDash returns at once when no dash is running, so for a normal attack
                // this does nothing.
                InterruptDash();          // 通常は中断
            }

            // A press during an attack is ignored; the flag is cleared by the animation's
            // completion, a jump, damage or ForceIdleLoop.
            if (!isAttacking)
            {
                isAttacking = true;
                string animName = isRapidAttackWindow ? "DASH_ATTACK1" : "ATTACK";
                SetAnimation(animName, false);
            }
        }


        // --- ジャンプ入力 ---
        if (Input.GetKeyDown(KeyCode.Space) && !isJumping && !isDashing && !isRecovering)
        {
            // Only landing on a Ground-tagged collider clears this flag, which blocks a second
            // jump in the air.
            isJumping = true;
            isAttacking = false;    // ジャンプで切られた攻撃はここで終わる

            // 現在の Y 速度をリセットしてから力を加える（ジャンプ力を一定にする）
            rb.velocity = new Vector2(
                rb.velocity.x,
                Mathf.Max(rb.velocity.y, 0f) // 下方向の速度が大きいとジャンプ力が弱まるため、0未満補正
            );

            rb.AddForce(Vector2.up * jumpForce, ForceMode2D.Impulse);

            SetAnimation("JUMP", false);
        }

        // SetAnimation returns early when the same loop is already playing, so calling this every
        // frame does not restart WALK or IDLE.
        if (!isJumping && !isAttacking && !isDamaged && !isDashing && !isRecovering)
        {
            // This is an exact comparison: any nonzero x velocity counts as walking.
            SetAnimation(rb.velocity.x != 0 ? "WALK" : "IDLE", true);
        }


        // スキル発動
        if (Input.GetKeyDown(KeyCode.A))
        {
            // A cooldown starts only when the skill actually fires; presses during a cooldown are
            // dropped, not queued.
            switch (currentSkill)
            {
                case SkillType.Dash:
                    // Example: with an 8 s cooldown, a dash at t=3 sets nextDashTime to 11, and
                    // the key does nothing until then.
                    if (!isDashing && Time.time >= nextDashTime)
                    {
                        UseSkill_DashThrough();
                        nextDashTime = Time.time + dash.cooldown;   // クールタイム開始
                    }
                    break;
                case SkillType.Recovery:
                    if (!isRecovering && Time.time >= nextRecoveryTime)
                    {
                        UseSkill_Recovery();
                        nextRecoveryTime = Time.time + recovery.cooldown;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Negating the x scale mirrors the whole transform, children included; facingRight must stay
    /// in step with the scale sign.
    /// </summary>
    private void Flip()
    {
        facingRight = !facingRight;
        transform.localScale = new Vector3(-transform.localScale.x,
                                           transform.localScale.y,
                                           transform.localScale.z);
    }

    /// <summary>
    /// Works only on track 0. A missing animation is skipped with a warning. A call for the
    /// animation already playing is ignored, unless it is a one-shot that has finished. Otherwise
    /// it starts the animation, tells the audio director, and queues IDLE after ATTACK, JUMP or
    /// DASH_ATTACK1.
    /// </summary>
    void SetAnimation(string animationName, bool loop)
    {
        if (skeletonAnimation == null || isDead) return;

        Spine.Animation anim = skeletonAnimation.Skeleton.Data.FindAnimation(animationName);
        if (anim == null)
        {
            Debug.LogWarning($"[SetAnimation] アニメ '{animationName}' は未登録。Spineに追加予定？ スキップします。");
            return;
        }

        // 現在再生中のアニメーションと異なるなら再生
        var currentTrack = skeletonAnimation.AnimationState.GetCurrent(0);
        bool isSameAnim = currentTrack != null && currentTrack.Animation != null && currentTrack.Animation.Name == animationName;
        // A finished non-looping entry counts as stopped, so the same one-shot, such as a second
        // ATTACK, can be replayed.
        bool isStillPlaying = currentTrack != null && (currentTrack.Loop || !currentTrack.IsComplete); // ループは 1 周後も再生中

        if (isSameAnim && isStillPlaying) return;

        Debug.Log($"[SetAnimation] → 再生開始: {animationName} (loop: {loop})");

        skeletonAnimation.AnimationState.SetAnimation(0, animationName, loop);

        audioDirector?.AnimationStarted(animationName);

        // 攻撃・ジャンプ・ダッシュ攻撃はその後IDLEにキュー
        if (animationName == "ATTACK" || animationName == "JUMP" || animationName == "DASH_ATTACK1")
        {
            // IDLE is queued with a delay equal to the one-shot's length, so the track moves on
            // instead of holding the last frame.
            bool idleExists = skeletonAnimation.Skeleton.Data.FindAnimation("IDLE") != null;
            if (idleExists)
                skeletonAnimation.AnimationState.AddAnimation(0, "IDLE", true, anim.Duration);
        }
        Debug.Log($"[SetAnimation] → {animationName} 再生");
    }

    /// <summary>
    /// Spine also raises Complete at the end of each loop of a looping entry; only ATTACK,
    /// DASH_ATTACK1 and JUMP are handled here.
    /// </summary>
    void OnAnimationComplete(TrackEntry entry)
    {
        if (isDead) return;
        if (entry == null || entry.Animation == null) return;

        string finishedAnim = entry.Animation.Name;

        // 攻撃アニメ終了時
        if (finishedAnim == "ATTACK" || finishedAnim == "DASH_ATTACK1")
        {
            isAttacking = false;

            // In the air, no locomotion animation is set; the IDLE queued by SetAnimation follows
            // instead.
            if (!isJumping)
                SetAnimation(rb.velocity.x != 0 ? "WALK" : "IDLE", true);
        }
        // ジャンプアニメ終了時
        else if (finishedAnim == "JUMP")
        {
            // isJumping は着地（OnCollisionEnter2D）で戻す: 空中でアニメが終わっても二段ジャンプさせない
            if (!isAttacking)
                SetAnimation(rb.velocity.x != 0 ? "WALK" : "IDLE", true);
        }

    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Touching any collider tagged Ground allows jumping again.
        if (collision.gameObject.CompareTag("Ground"))
        {
            isJumping = false;
            if (!isAttacking)
            {
                SetAnimation(rb.velocity.x != 0 ? "WALK" : "IDLE", true);
            }
        }

    }

    private void OnSpineEvent(TrackEntry entry, Spine.Event e)
    {
        // Matches the Spine event name exactly, case included.
        if (e.Data.Name == "Attack_Hit")
        {
            attackHitTrigger = true;
            Debug.Log("[PlayerController] 攻撃ヒットイベント発火！");
        }
    }

    public bool IsAttacking()
    {
        // True from the start of an attack until its animation completes, or until a jump, damage,
        // death or ForceIdleLoop clears it.
        return isAttacking;
    }

    /* ================================================================
     *  Spine‐Event 攻撃フラグ読み取りを 1 回限りで
     * ================================================================ */
    public bool ConsumeAttackTrigger()
    {
        // Returns true once per Attack_Hit event; later calls return false until the next event,
        // so only the first caller sees each hit.
        if (attackHitTrigger)
        {
            attackHitTrigger = false;   // 1 回呼ばれたら即 false に戻す
            return true;
        }
        return false;
    }

    /* ================================================================
     *  停止検出用ヘルパーメソッド
     * ================================================================ */
    void CheckAndRecoverIfStuck()
    {
        // Runs every LateUpdate. The DAMAGE state is skipped because PlayDamageReaction queues its
        // own IDLE.
        if (skeletonAnimation == null || isDead) return;
        if (isDamaged)
        {
            Debug.LogWarning("[Recovery] DAMAGE中 → 復旧不要");
            return;
        }

        // 今のトラック状況を取得
        var track = skeletonAnimation.AnimationState.GetCurrent(0);

        // track が null または animation が null または 完了していたら止まっている扱い
        if (track == null || track.Animation == null || (track.IsComplete && !track.Loop))
        {
            // A null track, a null animation or a finished non-looping entry counts as stalled,
            // e.g. a DASH animation that ends before the dash coroutine sets IDLE.
            Debug.LogWarning("[Recovery] アニメーションが停止しているため、強制再生を試みます。");

            // 状態に応じて復旧アニメ名を決める
            if (isAttacking)
            {
                Debug.LogWarning("[Recovery] 攻撃中 → ATTACK アニメで復旧");
                // Replaying ATTACK while the flag is still set gives OnAnimationComplete another
                // chance to clear it.
                SetAnimation("ATTACK", false);
            }
            else if (isJumping)
            {
                Debug.LogWarning("[Recovery] ジャンプ中 → JUMP アニメで復旧");
                SetAnimation("JUMP", false);
            }
            else
            {
                // A 0.01 threshold treats tiny drift as standing still.
                string defaultAnim = Mathf.Abs(rb.velocity.x) > 0.01f ? "WALK" : "IDLE";
                Debug.LogWarning($"[Recovery] 通常状態 → {defaultAnim} アニメで復旧");
                SetAnimation(defaultAnim, true);
            }

            // デバッグチェック（track や animation が null、完了状態なども出力）
            if (track == null)
            {
                // These checks read the entry captured before the replay, so they only log why the
                // track counted as stalled.
                Debug.LogWarning("[Recovery] track が null");
                return;
            }

            if (track.Animation == null)
            {
                Debug.LogWarning("[Recovery] animation が null");
                return;
            }

            if (track.IsComplete)
            {
                Debug.LogWarning("[Recovery] アニメ完了状態 → 強制再生");
            }

        }
    }

    /// <summary>
    /// Runs after Update, so the stall check sees the animation choices made this frame.
    /// </summary>
    void LateUpdate()
    {
        CheckAndRecoverIfStuck();
    }

    /// <summary>
    /// Sets the damaged flag, ends any attack, plays DAMAGE with IDLE queued after it, schedules
    /// the flag reset for the DAMAGE length, then starts the flash and the knockback.
    /// </summary>
    public void PlayDamageReaction()
    {
        if (isDead)
        {
            Debug.LogWarning("[PlayerController] 死亡状態なのでDAMAGEアニメ無効");
            return;
        }
        Debug.Log("[PlayerController] DAMAGEアニメ再生");
        isDamaged = true;
        isAttacking = false;    // DAMAGEで切られた攻撃はここで終わる
        SetAnimation("DAMAGE", false);

        var damageAnim = skeletonAnimation.Skeleton.Data.FindAnimation("DAMAGE");
        if (damageAnim != null)
        {
            // SetAnimation queues IDLE only after ATTACK, JUMP and DASH_ATTACK1, so DAMAGE needs
            // its own queue entry.
            skeletonAnimation.AnimationState.AddAnimation(0, "IDLE", true, damageAnim.Duration);
            // For the length of DAMAGE, isDamaged blocks the locomotion animation in Update and
            // the stall check in LateUpdate.
            Invoke(nameof(ResetDamageFlag), damageAnim.Duration);
        }

        // ★点滅コルーチンを呼ぶ
        StartCoroutine(FlashRoutine());

        ApplyKnockback();
    }

    void ApplyKnockback()
    {
        float knockbackBackForce = 5f;
        float knockbackUpForce = 2f;

        // Pushes away from the facing direction: when facing right the impulse is (-5, 2).
        int direction = facingRight ? -1 : 1;

        // ★ 一度速度リセットしてから吹き飛ぶ
        rb.velocity = Vector2.zero;

        rb.AddForce(new Vector2(knockbackBackForce * direction, knockbackUpForce), ForceMode2D.Impulse);
    }

    /// <summary>
    /// With 0.5 s and 0.1 s this gives five cycles, each 0.05 s hidden then 0.05 s shown. The timer
    /// counts cycles, not real time, and WaitForSeconds follows the time scale.
    /// </summary>
    System.Collections.IEnumerator FlashRoutine()
    {
        float duration = 0.5f; // 全体の点滅秒数
        float interval = 0.1f; // 消えて出る周期（短め）
        float timer = 0f;

        var renderer = skeletonAnimation.GetComponent<MeshRenderer>();
        if (renderer == null)
        {
            Debug.LogWarning("[PlayerController] MeshRenderer が見つかりません！");
            yield break;
        }

        while (timer < duration)
        {
            renderer.enabled = false;
            yield return new WaitForSeconds(interval / 2);

            renderer.enabled = true;
            yield return new WaitForSeconds(interval / 2);

            timer += interval;
        }

        renderer.enabled = true; // 最後に必ずオンに戻す
    }

    void ResetDamageFlag()
    {
        isDamaged = false;
    }

    /// <summary>
    /// Order matters: LOSE is started before isDead is set, because SetAnimation returns early once
    /// the player is dead.
    /// </summary>
    public void PlayLoseAnimation()
    {
        Debug.Log("[PlayerController] LOSEアニメ再生（ループ）");

        // ★ Rigidbody物理処理を有効に設定
        rb.bodyType = RigidbodyType2D.Dynamic;
        rb.gravityScale = 1f;

        // ★ 倒れるアニメ再生
        SetAnimation("LOSE", true);

        // ★ 死亡フラグをON → Update()処理すべて止める
        isDead = true;

        // ★攻撃やジャンプ中だったら念のために停止
        isAttacking = false;
        isJumping = false;
        isDamaged = false;
    }

    // --- ダッシュ開始 ---
    void UseSkill_DashThrough()
    {
        // The DASH animation, the movement coroutine and the attack window all start together.
        // Example: a 0.4 s DASH at t=5 opens the dash-attack window until 5.6.
        SetAnimation("DASH", false);
        // Any earlier dash coroutine is stopped so two loops never write the velocity at once.
        if (dashRoutine != null) StopCoroutine(dashRoutine);
        dashRoutine = StartCoroutine(DashThroughCoroutine());

        // ★攻撃ウィンドウを設定（ダッシュ時間 + その後0.2秒）
        float anim = dash.duration;

        var dashAnim = skeletonAnimation.Skeleton.Data.FindAnimation("DASH");
        if (dashAnim != null)
            anim = dashAnim.Duration;

        dashAttackWindowEnd = Time.time + anim + 0.2f;
    }

    // --- 実際の移動・無敵時間 ---
    System.Collections.IEnumerator DashThroughCoroutine()
    {
        // While this flag is set, Update skips movement, jumping and locomotion animations. The
        // loop below also ends early if the flag is cleared elsewhere.
        isDashing = true;

        int orgLayer = gameObject.layer;
        gameObject.layer = LayerMask.NameToLayer("PlayerDash");

        float dir = facingRight ? 1f : -1f;
        // Example: distance 6 and duration 0.25 give 24 units per second.
        float runSpeed = dash.distance / dash.duration;

        float elapsed = 0f;
        while (elapsed < dash.duration && isDashing)
        {
            // The vertical velocity is kept, so gravity still acts; the velocity is rewritten on
            // each physics step.
            rb.velocity = new Vector2(dir * runSpeed, rb.velocity.y);
            elapsed += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }

        // Both axes are zeroed, so the dash ends with a full stop.
        rb.velocity = Vector2.zero;
        gameObject.layer = orgLayer;
        isDashing = false;

        // IDLE is set only when no attack, damage or death state owns the animation.
        if (!isAttacking && !isDamaged && !isDead)
            SetAnimation("IDLE", true);
    }

    public bool IsDashing() => isDashing;

    /// <summary>
    /// The heal is clamped to maxHP; e.g. 90 HP with a 20 heal and a maximum of 100 gives 100.
    /// </summary>
    void UseSkill_Recovery()          // HP を直接戻す
    {
        Debug.Log("[Skill] Recovery 発動");

        var stats = GetComponent<PlayerStats>();
        if (stats != null)
        {
            stats.currentHP = Mathf.Min(stats.currentHP + recovery.healAmount,
                                        stats.maxHP);
            Debug.Log($"回復した！現在HP: {stats.currentHP}");
        }

        // 回復アニメ（あれば）
        if (!isRecovering)
        {
            // The flag blocks movement writes, jumping, locomotion animations and another Recovery
            // until RecoveryLockCoroutine clears it.
            isRecovering = true;
            SetAnimation("RECOVERY", false);
            StartCoroutine(RecoveryLockCoroutine());
        }
    }


    /// <summary>
    /// Matching trims whitespace and ignores case, so " Dash " selects Dash and any other text
    /// gives None; skillName must not be null.
    /// </summary>
    public void SetCurrentSkill(string skillName)
    {
        switch (skillName.Trim().ToLowerInvariant())
        {
            case "dash": currentSkill = SkillType.Dash; break;
            case "recovery": currentSkill = SkillType.Recovery; break;
            default: currentSkill = SkillType.None; break;
        }
        Debug.Log($"現在のスキルを変更：{currentSkill}");
    }

    /// <summary>
    /// Clears the attack, jump and damage flags but not the dash or recovery flags. If IDLE is
    /// already looping, SetAnimation leaves it running.
    /// </summary>
    public void ForceIdleLoop()
    {
        if (skeletonAnimation == null || isDead) return;

        // ① 内部ステートを完全クリア
        isAttacking = isJumping = isDamaged = false;

        // ② IdleをTrack 0にセットし、デフォルトMixで再生
        SetAnimation("IDLE", true);                               // ← trackEntry.Loop=true
    }

    void InterruptDash()
    {
        if (!isDashing) return;

        if (dashRoutine != null)
        {
            // Stopping the coroutine skips its end-of-dash steps, so the stop and the layer reset
            // are done here instead, without switching to IDLE.
            StopCoroutine(dashRoutine);
            dashRoutine = null;
        }

        // 即停止
        rb.velocity = Vector2.zero;
        gameObject.layer = LayerMask.NameToLayer("Player");     // PlayerDash → Player へ戻す
        isDashing = false;
    }

    System.Collections.IEnumerator RecoveryLockCoroutine()
    {
        // duration が 0 か負なら、アニメの長さをフォールバックに使う
        float lockTime = recovery.duration;

        // Example: with duration 0 and a 1.2 s RECOVERY animation, the lock lasts 1.2 s.
        if (lockTime <= 0f)
        {
            var anim = skeletonAnimation.Skeleton.Data.FindAnimation("RECOVERY");
            lockTime = (anim != null) ? anim.Duration : 1f;   // 見つからなければ 1 秒
        }

        // WaitForSeconds uses scaled time, so a pause with time scale 0 extends the lock.
        yield return new WaitForSeconds(lockTime);

        isRecovering = false;

        if (!isJumping && !isAttacking && !isDamaged && !isDead)
            SetAnimation("IDLE", true);
    }

    /// <summary>
    /// Starting at -1 makes the dash-attack window check fail until the first dash sets a real end
    /// time.
    /// </summary>
    private float dashAttackWindowEnd = -1f;

}
