using GALREVAN.Framework.Business;

/// <summary>
/// Stand-in for the sign-in service, which this program does not include: the signed-in user is the id that the request
/// carries in its "X-User-Id" header (an empty id when the header is absent).
/// </summary>
public static class SignInStandIn
{
    public static RequestUser GetRequestUser(HttpRequest request)
    {
        Guid.TryParse(request.Headers["X-User-Id"].ToString(), out var userId);
        return new RequestUser { UserId = userId };
    }
}
