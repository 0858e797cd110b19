namespace JalneRix
{
    // The results DockStoreApiClient hands to the page; each property is a name the page reads.

    class h<T1, T2>
    {
        public h(T1 status, T2 error) { this.status = status; this.error = error; }
        public T1 status { get; private set; }
        public T2 error { get; private set; }
    }

    class n<T1, T2>
    {
        public n(T1 status, T2 apps) { this.status = status; this.apps = apps; }
        public T1 status { get; private set; }
        public T2 apps { get; private set; }
    }

    class o<T1, T2>
    {
        public o(T1 status, T2 skins) { this.status = status; this.skins = skins; }
        public T1 status { get; private set; }
        public T2 skins { get; private set; }
    }

    class p<T1, T2, T3, T4, T5, T6>
    {
        public p(T1 status, T2 email, T3 user, T4 encryptedPasswordMd5, T5 autoLogin, T6 userDidSignOut) { this.status = status; this.email = email; this.user = user; this.encryptedPasswordMd5 = encryptedPasswordMd5; this.autoLogin = autoLogin; this.userDidSignOut = userDidSignOut; }
        public T1 status { get; private set; }
        public T2 email { get; private set; }
        public T3 user { get; private set; }
        public T4 encryptedPasswordMd5 { get; private set; }
        public T5 autoLogin { get; private set; }
        public T6 userDidSignOut { get; private set; }
    }

    class r<T1, T2>
    {
        public r(T1 status, T2 isVisible) { this.status = status; this.isVisible = isVisible; }
        public T1 status { get; private set; }
        public T2 isVisible { get; private set; }
    }

    class s<T1>
    {
        public s(T1 dockVisibility) { this.dockVisibility = dockVisibility; }
        public T1 dockVisibility { get; private set; }
    }

    class t<T1, T2, T3, T4>
    {
        public t(T1 status, T2 username, T3 passwordHash, T4 token) { this.status = status; this.username = username; this.passwordHash = passwordHash; this.token = token; }
        public T1 status { get; private set; }
        public T2 username { get; private set; }
        public T3 passwordHash { get; private set; }
        public T4 token { get; private set; }
    }

    class u<T1, T2, T3>
    {
        public u(T1 status, T2 username, T3 token) { this.status = status; this.username = username; this.token = token; }
        public T1 status { get; private set; }
        public T2 username { get; private set; }
        public T3 token { get; private set; }
    }

    class v<T1, T2, T3>
    {
        public v(T1 status, T2 error, T3 username) { this.status = status; this.error = error; this.username = username; }
        public T1 status { get; private set; }
        public T2 error { get; private set; }
        public T3 username { get; private set; }
    }

    class w<T1, T2>
    {
        public w(T1 status, T2 username) { this.status = status; this.username = username; }
        public T1 status { get; private set; }
        public T2 username { get; private set; }
    }

    class x<T1, T2, T3>
    {
        public x(T1 status, T2 connectionStatus, T3 userId) { this.status = status; this.connectionStatus = connectionStatus; this.userId = userId; }
        public T1 status { get; private set; }
        public T2 connectionStatus { get; private set; }
        public T3 userId { get; private set; }
    }

    class y<T1, T2, T3, T4>
    {
        public y(T1 status, T2 connectionStatus, T3 userId, T4 token) { this.status = status; this.connectionStatus = connectionStatus; this.userId = userId; this.token = token; }
        public T1 status { get; private set; }
        public T2 connectionStatus { get; private set; }
        public T3 userId { get; private set; }
        public T4 token { get; private set; }
    }

    class z<T1, T2>
    {
        public z(T1 status, T2 keyData) { this.status = status; this.keyData = keyData; }
        public T1 status { get; private set; }
        public T2 keyData { get; private set; }
    }

    class aa<T1>
    {
        public aa(T1 status) { this.status = status; }
        public T1 status { get; private set; }
    }

    class ab<T1, T2>
    {
        public ab(T1 status, T2 games) { this.status = status; this.games = games; }
        public T1 status { get; private set; }
        public T2 games { get; private set; }
    }

    class ac<T1, T2>
    {
        public ac(T1 status, T2 percentage) { this.status = status; this.percentage = percentage; }
        public T1 status { get; private set; }
        public T2 percentage { get; private set; }
    }

    class ad<T1, T2>
    {
        public ad(T1 status, T2 gameData) { this.status = status; this.gameData = gameData; }
        public T1 status { get; private set; }
        public T2 gameData { get; private set; }
    }

    class ae<T1, T2>
    {
        public ae(T1 status, T2 runningGameData) { this.status = status; this.runningGameData = runningGameData; }
        public T1 status { get; private set; }
        public T2 runningGameData { get; private set; }
    }

    class af<T1, T2>
    {
        public af(T1 status, T2 count) { this.status = status; this.count = count; }
        public T1 status { get; private set; }
        public T2 count { get; private set; }
    }

    class ag<T1>
    {
        public ag(T1 count) { this.count = count; }
        public T1 count { get; private set; }
    }

    class ah<T1, T2>
    {
        public ah(T1 userDisplayName, T2 userId) { this.userDisplayName = userDisplayName; this.userId = userId; }
        public T1 userDisplayName { get; private set; }
        public T2 userId { get; private set; }
    }

    class ai<T1, T2, T3>
    {
        public ai(T1 userDisplayName, T2 userId, T3 onlineStatus) { this.userDisplayName = userDisplayName; this.userId = userId; this.onlineStatus = onlineStatus; }
        public T1 userDisplayName { get; private set; }
        public T2 userId { get; private set; }
        public T3 onlineStatus { get; private set; }
    }

    class aj<T1, T2, T3, T4>
    {
        public aj(T1 action, T2 gameName, T3 userDisplayName, T4 userId) { this.action = action; this.gameName = gameName; this.userDisplayName = userDisplayName; this.userId = userId; }
        public T1 action { get; private set; }
        public T2 gameName { get; private set; }
        public T3 userDisplayName { get; private set; }
        public T4 userId { get; private set; }
    }

    class ak<T1, T2>
    {
        public ak(T1 action, T2 count) { this.action = action; this.count = count; }
        public T1 action { get; private set; }
        public T2 count { get; private set; }
    }

    class al<T1, T2, T3, T4, T5>
    {
        public al(T1 text, T2 time, T3 userDisplayName, T4 userId, T5 serviceName) { this.text = text; this.time = time; this.userDisplayName = userDisplayName; this.userId = userId; this.serviceName = serviceName; }
        public T1 text { get; private set; }
        public T2 time { get; private set; }
        public T3 userDisplayName { get; private set; }
        public T4 userId { get; private set; }
        public T5 serviceName { get; private set; }
    }

    class am<T1>
    {
        public am(T1 connectionStatus) { this.connectionStatus = connectionStatus; }
        public T1 connectionStatus { get; private set; }
    }

    class an<T1, T2>
    {
        public an(T1 status, T2 installState) { this.status = status; this.installState = installState; }
        public T1 status { get; private set; }
        public T2 installState { get; private set; }
    }

    class ao<T1, T2, T3>
    {
        public ao(T1 status, T2 error, T3 errorCode) { this.status = status; this.error = error; this.errorCode = errorCode; }
        public T1 status { get; private set; }
        public T2 error { get; private set; }
        public T3 errorCode { get; private set; }
    }

    class ap<T1, T2, T3, T4>
    {
        public ap(T1 status, T2 authorizationKey, T3 appId, T4 appName) { this.status = status; this.authorizationKey = authorizationKey; this.appId = appId; this.appName = appName; }
        public T1 status { get; private set; }
        public T2 authorizationKey { get; private set; }
        public T3 appId { get; private set; }
        public T4 appName { get; private set; }
    }

    class aq<T1, T2>
    {
        public aq(T1 uid, T2 progress) { this.uid = uid; this.progress = progress; }
        public T1 uid { get; private set; }
        public T2 progress { get; private set; }
    }

    class ar<T1>
    {
        public ar(T1 uid) { this.uid = uid; }
        public T1 uid { get; private set; }
    }
}
