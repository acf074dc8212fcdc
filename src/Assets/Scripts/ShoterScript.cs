/*
 * Turns a rigidbody about its vertical axis and pulls back a bar that then releases the balls
 * resting on it. Mouse input drives it for the current player, and a timed state machine drives it
 * otherwise. Update only samples the mouse. FixedUpdate runs UpdateControl, pins the body to its
 * start position, moves the spring from the bar's pull value, clears the ball list and clamps yaw
 * to a range for each player. OnCollisionStay then refills the ball list before the next
 * FixedUpdate uses it. SetGameScript must run first, because all control returns early while game
 * is null.
 */
using UnityEngine;

public class ShoterScript : MonoBehaviour {

    /// <summary>
    /// These are the AI phases, cycling TakeMove, TakeWait, CenterMove, Pulling, PullWait and back
    /// to TakeMove; stepTime counts down in each phase and a negative value moves to the next.
    /// </summary>
    private enum Step {
        TakeMove,
        TakeWait,
        CenterMove,
        Pulling,
        PullWait,
    }

    public int playerNumber;
    public GameObject pusher;
    public GameObject spring;
    public GameObject packun;
    public AudioClip pullSound;
    public AudioClip hitSound;
    /// <summary>
    /// Filled by OnCollisionStay and cleared every FixedUpdate; slots from numBalls upward stay
    /// null, and at most four objects are held.
    /// </summary>
    private GameObject[] balls = new GameObject[4];
    private BarScript barScript;
    private int numBalls = 0;
    /// <summary>
    /// Horizontal unit vector pointing from packun toward this object, computed once in Start; dot
    /// products against it tell whether a direction points away from packun.
    /// </summary>
    private Vector3 packunDir;
    private GameScript game;
    private bool isMouseDown = false;
    /// <summary>
    /// Lets UpdateControl detect the release step: the button was down on the last control pass and
    /// is up now.
    /// </summary>
    private bool isPrevMouseDown = false;
    private bool isPullSound = false;
    private Vector3 mousePos = Vector3.zero;
    private AudioSource audioSrc;

    private Step step = Step.TakeMove;
    private float stepTime = 0;
    private float stepValue = 0;
    /// <summary>
    /// Stores packun's height from the previous Pulling pass, so the AI fires only while that
    /// height is rising.
    /// </summary>
    private float prevHead = 0;

    private Vector3 basePosition;

    private float getDelayTime()
    {
        return (0.7f);
    }

    private float getStepValue()
    {
        // Random.Range(0,2) yields 0 or 1, so the spin is +152 or -152 degrees per second when
        // passed to Rotation.
        return ((Random.Range(0,2)!=0?10:-10) * 15.2f);
    }


    public void SetGameScript(GameScript game_)
    {
        game = game_;
    }

    /// <summary>
    /// Sets stepTime to 0, so the next AI pass ends CenterMove at once and goes to Pulling.
    /// </summary>
    public void ResetDir()
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.Euler(Vector3.zero);
        pusher.transform.localRotation = Quaternion.Euler(Vector3.zero);
        step = Step.CenterMove;
        stepTime = 0f;
    }

    void Start () {
        // FixedUpdate moves the body back here every step, so collisions and torque can only
        // rotate it.
        basePosition = rigidbody.position;
        rigidbody.centerOfMass = Vector3.zero;
        barScript = pusher.GetComponent<BarScript>();
        audioSrc = GetComponent<AudioSource>();
        step = Step.TakeMove;
        stepTime = getDelayTime();
        stepValue = getStepValue();

        //　パックンの向き取得
        packunDir = transform.position - packun.transform.position;
        // 高さ方向は成分を消去
        packunDir.y = 0;
        // 正規化
        packunDir.Normalize();

    }

    private void Rotation(float v)
    {
        Vector3 speed = new Vector3(0, v, 0);
        // A yaw of v times the step time is applied; for example, v = 152 with a 0.02 s step turns
        // the body by 3.04 degrees.
        Quaternion deltaRotation = Quaternion.Euler(speed * Time.deltaTime );
        rigidbody.MoveRotation(rigidbody.rotation * deltaRotation);
    }

	void Update () {

        // マウス情報更新
        if ((game != null) && (playerNumber == game.crntPlayer) && (!rigidbody.isKinematic)
            && (game.state != GameScript.States.Pause) && (game.state != GameScript.States.Result)) {

            // マウスがクリックされているか
            isMouseDown = Input.GetMouseButton(0);

            // The position is refreshed only while the button is held, so on release mousePos
            // keeps the last held point.
            if (isMouseDown){
                mousePos = new Vector3(
                    Mathf.Max(0, Mathf.Min(Screen.width, Input.mousePosition.x)),
                    Mathf.Max(0, Mathf.Min(Screen.height, Input.mousePosition.y)),
                    Input.mousePosition.z);
            }

        }

    }


    void UpdateControl () {

        // While paused, in Result, kinematic or without a game, isPrevMouseDown is not updated
        // either.
        if ((rigidbody.isKinematic) || (game == null) || (game.state == GameScript.States.Pause) || (game.state == GameScript.States.Result)) {
            return;
        }


        // 人力で動かしているとき
        if (playerNumber == game.crntPlayer) {

            bool idle = false;

            // マウスが押されている状態
            if (isMouseDown) {

                Ray ray = Camera.main.ScreenPointToRay(mousePos);
                RaycastHit hit;

                int layerMask = 1<<10;

                // マウスと砲台を貫く、地面にあたるレイを飛ばす
                if (Physics.Raycast(ray.origin, ray.direction, out hit, float.PositiveInfinity ,layerMask)) {
                    
                    // d is the horizontal distance from the body to the ground hit, and it is
                    // taken before normalising.
                    Vector3 direction = hit.point - transform.position;
                    direction.y = 0f;
                    float d = direction.magnitude;
                    direction.Normalize();

                    //　砲台の向きから正面ベクトルを計算
                    float rad = ((transform.rotation.eulerAngles.y - 90f) / 180f) * Mathf.PI;
                    // This is a facing vector built from yaw with a 90-degree offset; yaw 90 gives
                    // rad 0 and aim (0, 0, -1).
                    Vector3 aim = new Vector3(-Mathf.Sin(rad), 0, -Mathf.Cos(rad));

                    // loc > 0.15 means the pointer lies on the side facing away from packun.
                    float loc = Vector3.Dot(packunDir, direction);

                    // The sign of cros.y says which side of aim the pointer is on, and its size is
                    // the sine of the angle between them.
                    Vector3 cros = Vector3.Cross(direction, aim);

                    //ストック部分に狙いをつけている時
                    if ((d > 0.8f) && (loc > 0.15f)) {

                        // 位置が合っていない時は補正
                        if (Mathf.Abs(cros.y) > 0.3f) {

                            // Beyond about 17.5 degrees of error (sin = 0.3), a torque
                            // proportional to cros.y is applied instead of setting the rotation
                            // directly.
                            rigidbody.AddTorque(new Vector3(0f, cros.y * -50000f * Time.deltaTime, 0));

                        }
                        // 位置があっているときは角度を追従させる
                        else  {

                            Quaternion upQuat = Quaternion.FromToRotation(transform.position, direction);
                            Quaternion targetQuat = Quaternion.AngleAxis(upQuat.eulerAngles.y + 25f + 125 * playerNumber, Vector3.up);
                            rigidbody.MoveRotation(Quaternion.Slerp(rigidbody.rotation, targetQuat, Time.deltaTime * 20f));
                        }
                        // Marking the step as not idle keeps the angular velocity from being
                        // zeroed below.
                        idle = true;
                    }

                    // バネを張る処理
                    if (d > 0.8f)  {
                        
                        // The pull grows with distance beyond 0.8 and caps at 1; d = 1.3 gives
                        // 0.5, and d = 2.5 gives 1.
                        float value = Mathf.Min(d - 0.8f, 1.0f);
                        // Pulling takes a change, so target minus current moves the bar to exactly
                        // value.
                        barScript.Pulling(value - barScript.GetPullValue());

                        // 引っ張り音再生
                        if ((value > 0.5f) && (!isPullSound)) {
                            audioSrc.PlayOneShot(pullSound);
                            isPullSound = true;
                        }

                    }

                }


            }
            // 前回フレームではマウスが押されていたがそうでなくなったとき = クリックを終了した時
            else if (isPrevMouseDown) {

                // 射出 音再生
                audioSrc.PlayOneShot(hitSound);

                // Releases whatever objects were gathered in balls since the last clearing.
                barScript.PullFree(balls);

                idle = true;

            }
            // どちらでもないとき
            else {
                isPullSound = false;
            }

            // ストック部分に狙いをつけていないとき、マウスクリックしてないときは止まる
            if (!idle) {
                // Stops leftover spin whenever the player is neither aiming at the stock area nor
                // releasing.
                rigidbody.angularVelocity = Vector3.zero;
            }

            isPrevMouseDown = isMouseDown;

        }

        // AIが動かしているとき
        else {

            stepTime -= Time.deltaTime;

            switch(step) {

            // その場でぐるぐる回っている
            case Step.TakeMove:

                // ある程度回ったら、別の状態へ
                if (stepTime < 0) {
                    step = Step.TakeWait;
                    // TakeWait lasts 1 s and CenterMove lasts 2.2 s.
                    stepTime = 1.0f;
                }
                // 回っている
                else {
                    Rotation(stepValue);
                }
                break;
                
            case Step.TakeWait:
                if (stepTime < 0) {
                    step = Step.CenterMove;
                    stepTime = 2.2f;
                }
                break;

            //　パックンの方向へ向きを合わせる
            case Step.CenterMove:

                if (stepTime < 0) {
                    step = Step.Pulling;
                    stepTime = getDelayTime();
                } else {

                    // 砲台の回転から向きベクトルを作成
                    Quaternion centerRot = transform.rotation;
                    float rad = ((centerRot.eulerAngles.y - 90f) / 180f) * Mathf.PI;
                    Vector3 centerDir = new Vector3(-Mathf.Sin(rad), 0, -Mathf.Cos(rad));

                    // 指定方向とパックン方向の外積（2次元）を求める
                    Vector3 centerCros = Vector3.Cross(packunDir, centerDir);

                    // 指定位置から外れているときはその分だけ回転
                    Rotation(centerCros.y * -100.0f);
                }
                break;
                
            case Step.Pulling:
                // パックンの回転から向きベクトルを作成
                Quaternion pRot = packun.transform.rotation;
                // Unlike aim, no 90-degree offset is applied to packun's yaw.
                float pRad = (pRot.eulerAngles.y / 180f) * Mathf.PI;
                Vector3 pCenterDir = new Vector3(-Mathf.Sin(pRad), 0, -Mathf.Cos(pRad));

                // 指定方向とパックン方向の内積を求める
                float pCenterLoc = Vector3.Dot(pCenterDir, packunDir);

                bool stopflag = false;
                // 頭が上げ下げされたら＋ストックの向きを向いたら、発射する
                if ((stepTime < 0) && (pCenterLoc > 0.5f) && (prevHead < packun.transform.position.y) && (packun.transform.position.y > 0.2f)) {
                    barScript.PullFree(balls);
                    step = Step.PullWait;
                    stepTime = 0.5f;

                    stopflag = true;
                }
                
                // ストック内に引き戻す
                if (!stopflag)
                    barScript.Pulling(0.83f - barScript.GetPullValue());
                prevHead = packun.transform.position.y;
                break;

            case Step.PullWait:
                if (stepTime < 0) {
                    stepTime = getDelayTime();
                    stepValue = getStepValue();
                    step = Step.TakeMove;
                }
                break;

            }
        }
    }

	void FixedUpdate () {

        //　操作system呼び出し
        UpdateControl();
        rigidbody.MovePosition(basePosition);

        // バネの更新
        Vector3 pos = spring.transform.localPosition;
        float pullValue = barScript.GetPullValue();
        // The spring position is interpolated linearly: pull 0 gives 0.023, pull 1 gives -0.025,
        // and pull 0.5 gives -0.001.
        pos.y = 0.023f * (1f - pullValue) + -0.025f * (pullValue);
        spring.transform.localPosition = pos;

        // ボール流しこみ
        numBalls = 0;
        // Cleared here so that only the contacts reported after this step fill the list.
        for (int i=0; i<balls.Length; ++i) balls[i] = null;

        // 固定処理
        float ry = rigidbody.rotation.eulerAngles.y;
        // For player 0, yaw wraps through 0, covering 320 to 360 and 0 to 100; yaw 250 snaps to
        // 320 and yaw 150 snaps to 100. Player 1 keeps 80 to 220, and player 2 keeps 200 to 340.
        if (playerNumber == 0) {
            if ((ry > 180f)&&(ry < 320f)) {
                rigidbody.rotation = Quaternion.Euler(new Vector3(0, 320f, 0));
            }
            if ((ry < 180f)&&(ry > 100f)) {
                rigidbody.rotation = Quaternion.Euler(new Vector3(0, 100f, 0));
            }
        } else if (playerNumber == 1) {
            if (ry < 80f) {
                rigidbody.rotation = Quaternion.Euler(new Vector3(0, 80f, 0));
            }
            if (ry > 220f) {
                rigidbody.rotation = Quaternion.Euler(new Vector3(0, 220f, 0));
            }
        } else if (playerNumber == 2) {
            if (ry < 200f) {
                rigidbody.rotation = Quaternion.Euler(new Vector3(0, 200f, 0));
            }
            if (ry > 340f) {
                rigidbody.rotation = Quaternion.Euler(new Vector3(0, 340f, 0));
            }
        }

    }

    void OnCollisionStay(Collision collision) {
        foreach (ContactPoint contact in collision.contacts) {
            // Each contact whose normal points mostly downward adds the object, so one object with
            // several contacts can fill several slots.
            if ((contact.normal.y < -0.8f) && (numBalls < balls.Length)) {
                balls[numBalls++] = collision.gameObject;
            }
        }
    }


}
