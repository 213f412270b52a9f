/// <summary>
/// What the platform store tells about an in-app product.
/// </summary>
public class ProductInfo
{
	public ProductInfo(string price)
	{
		Price = price;
	}

	/// <summary>
	/// The localized price, e.g. "$0.99".
	/// </summary>
	public string Price { get; private set; }
}
