Hallo Majd! Hier ist Nour, aus dem Café gestern Abend.
Majd = Nour! Schön, von dir zu hören. Wie geht's?
[wait 1s]
Gut. Ich wollte mich verabschieden.
Majd = Verabschieden? Wohin gehst du?
-> END
