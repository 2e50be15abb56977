Ciao Majd! Sono Nour, quella del bar di ieri sera.
Majd = Nour! Che bello sentirti. Come stai?
[wait 1s]
Bene. Volevo salutarti.
Majd = Salutarmi? Dove vai?
-> END
