Ich verlasse Syrien. Ich gehe nach Europa.
Majd = Das ist gefährlich, Nour.
Ich weiß. Aber zu bleiben ist noch gefährlicher.
Majd = Dann schreib mir jeden Tag.
Versprochen.
-> END
