<%@ Page Language="C#" Inherits="SaveImages" %>
