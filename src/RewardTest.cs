/*
 * Test scene helper: each left mouse press spawns the reward effect under this object. It animates
 * a random diamond amount toward the test label.
 */
using UnityEngine;

public class RewardTest : MonoBehaviour
{
    [SerializeField] GameObject _rewardPrefab;

    [SerializeField] GameObject _testLabel;

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetMouseButtonDown(0))
        {
            System.Random random = new System.Random();
            var effect = NGUITools.AddChild(gameObject, _rewardPrefab);
            var reward = effect.GetComponent<GetRewardEffect>();
            // Random.Next's upper bound is exclusive, so amounts range from 50 to 999.
            reward.ShowDiamond(new Vector3(0, 0), _testLabel.transform.position, random.Next(50,1000), null);
        }
    }
}
