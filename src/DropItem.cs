/*
 * Reward icon that is pushed up and to the left under 2D physics when created and destroys itself
 * after two seconds. InitUIData sets which reward icon it shows.
 */
using fmCommon;
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public class DropItem : GameBehaviour
{
    private Image img;

    private eReward kind = eReward.GOLD;

    protected override void Awake()
    {
        base.Awake();
        img = GetComponent<Image>();

        // Integer Random.Range excludes its max, so the horizontal force runs from -100 to -61;
        // the upward force is fixed at 200.
        rigidbody2D.AddForce(new Vector2(-60f + UnityEngine.Random.Range(-40, 0), 200F)); 
        Destroy(gameObject,2f);
    }

    private void MoveToChest()
    {
        collider2D.enabled = false;
        rigidbody2D.Sleep();
    }

    public override void InitUIData(object obj)
    {
        // obj is unboxed to int before the enum cast, so it must be a boxed int.
        kind = (eReward)(int)obj;
        SetDirty();
    }

    protected override void DirtyUpdate()
    {
        img.sprite = kind.GetIcon();
    }

    private void OnCollisionEnter2D(Collision2D col)
    {
        // Collisions continue only with the object named Floor; every other contact is ignored
        // from then on.
        if (!col.gameObject.name.Equals("Floor"))
            Physics2D.IgnoreCollision(collider2D, col.collider);
    }
}
