/// <summary>
/// Submits a coupon string under the action name "promo_coupon_use".
/// </summary>
public class CheckCouponAction : ActionBase
{
    public CheckCouponAction(string coupon) : base(40101, -1, 1, 0)
    {
        AddParameter("coupon", coupon);
    }

    public override string ActionName { get { return "promo_coupon_use"; } }
}
