<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>登录 - QUAROREX</title>
    <link href="/Content/Site.css" rel="stylesheet" />
    <script src="/Scripts/quarorex.js"></script>
</head>
<body>
    <h2>QUAROREX 登录</h2>
    <form id="login" action="/Login/Login" onsubmit="return login(this);">
        <label>用户名 <input name="LoginCode" /></label>
        <label>密码 <input name="Password" type="password" /></label>
        <button type="submit">登录</button>
    </form>
    <p id="msg"></p>
    <script>
        function login(form) {
            call(form.action, new FormData(form)).then(function (t) {
                if (t == "1") { location.href = "/Home/Index"; return; }
                document.getElementById('msg').textContent = t == "0" ? "用户名或密码错误" : t == "-1" ? "用户重复" : t;
            });
            return false;
        }
    </script>
</body>
</html>
