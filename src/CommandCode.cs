public enum CommandCode : byte
{
	ProductPurchaseRequest = 1,
	SubscriptionPurchaseRequest = 2,
	PurchaseResponse = 3,
	PurchaseVerifyRequest = 4,
	SubscriptionVerifyRequest = 5,
	PurchaseVerifyResponse = 6
}

public enum PurchaseStatus : byte
{
	Fail,
	NotVerified,
	Success
}
