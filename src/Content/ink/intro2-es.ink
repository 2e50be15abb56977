Me voy de Siria. Me voy a Europa.
Majd = Es peligroso, Nour.
Lo sé. Pero quedarse lo es todavía más.
Majd = Entonces escríbeme todos los días.
Te lo prometo.
-> END
